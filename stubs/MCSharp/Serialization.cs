// Stands in for the MCSharp runtime library: every object runs in this one process.
using System.Reflection;
using System.Runtime.Serialization;

namespace MCSharp
{
    public static class Serialization
    {
        /// <summary>
        /// Puts each serializable field of obj into info under its name.
        /// </summary>
        public static void Pack(SerializationInfo info, StreamingContext context, object obj)
        {
            MemberInfo[] members = FormatterServices.GetSerializableMembers(obj.GetType(), context);
            object[] values = FormatterServices.GetObjectData(obj, members);
            for (int i = 0; i < members.Length; i++)
                info.AddValue(members[i].Name, values[i]);
        }

        /// <summary>
        /// Sets each serializable field of obj back from info.
        /// </summary>
        public static void UnPack(SerializationInfo info, StreamingContext context, object obj)
        {
            MemberInfo[] members = FormatterServices.GetSerializableMembers(obj.GetType(), context);
            object[] values = new object[members.Length];
            for (int i = 0; i < members.Length; i++)
                values[i] = info.GetValue(members[i].Name, ((FieldInfo)members[i]).FieldType);
            FormatterServices.PopulateObjectMembers(obj, members, values);
        }
    }
}
