/*
 * Entry point that reads integers from a file, sorts them with QSort and writes them to
 * Sorted.out, printing the time each stage took. The root sort gets this object's sendStop as its
 * completion channel, and Main blocks on getStop until that single message arrives. The channel
 * and handler pair works the same way as in QSort: a bitmask records pending messages and waiting
 * callers, and a wakeup is issued only when both are present.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using MCSharp;

[Serializable]
public class Quicksort : System.Runtime.Serialization.ISerializable
{
    public static void Main(string[] args)
    {
        // When Init returns false nothing runs; otherwise FinalizeIt runs even if the sort throws.
        bool ok = Session.Init(args);

        if (!ok)
        {
            return;
        }

        try
        {
            Main_MCSharp_Wrapper(args);
        }
        finally
        {
            Session.FinalizeIt();
        }

    }

    private static void Main_MCSharp_Wrapper(string[] args)
    {
        int i;
        int nthreads=1;
        FileStream fis;
        StreamReader sr;
        int N;
        int [] arr;
        DateTime start, finish;
        Quicksort q;

        // Expects the thread count as the first argument and the input path as the second.
        if(args.Length<2) 
        {
            Console.WriteLine("Usage: Quicksort.exe <Number of threads/cores> <Input file name>");
            return ;
        }

        // Sets the number of threads with which sorting is done.

        nthreads = Convert.ToInt32(args[0]) ;

        fis = new FileStream(args[1],FileMode.Open, FileAccess.Read);
        sr = new StreamReader(fis);
        try
        {
            // The input has the count N on its first line and then one integer per line.
            N = Convert.ToInt32(sr.ReadLine());
            Console.WriteLine("N = "+N);
            arr = new int[N];

            start = DateTime.Now;
            for(i=0;i<N;i++)
                arr[i] = Convert.ToInt32(sr.ReadLine());

            finish = DateTime.Now;

            Console.WriteLine("read_data: " + (finish-start).TotalSeconds + " sec.");
        }
        finally
        {
            sr.Close();
            fis.Close();
        }

        q = new Quicksort();

        // For N=1000000 and nthreads=4, THRESHOLD is 62500, so ranges wider than that are split
        // across threads.
        int THRESHOLD = N/(4*nthreads);


        start = DateTime.Now;

        // A Quicksort instance serves only to receive completion, and the QSort instance does the
        // sorting.
        QSort qs = new QSort();
        qs.quicksort(0,N-1,arr,q.sendStop,THRESHOLD);
        // Returns only after the root sort has sent on q.sendStop, and the root sends only after
        // all of its descendants finish, so arr is fully sorted here.
        q.getStop.Get(new object[0]);

        finish = DateTime.Now;

        Console.WriteLine(N+" integers have been sorted in "+(finish-start).TotalSeconds
                      +" sec. in "+nthreads + " thread(s)");

        // Creates Sorted.out or overwrites it, with one sorted integer per line.
        fis = new FileStream("Sorted.out", FileMode.Create, FileAccess.Write);
        StreamWriter sw = new StreamWriter(fis);

        start = DateTime.Now;

        for(int idx=0;idx<N;idx++)
            sw.WriteLine(arr[idx]);

        finish = DateTime.Now;

        Console.WriteLine("write_data: " + (finish-start).TotalSeconds + " sec.");

        sw.Close();
        fis.Close();
    }

    /// <summary>
    /// Wakes a getStop waiter only when a caller is waiting and a message is pending at the same
    /// time.
    /// </summary>
    private void scangetStopsendStop() {
        if (!(this.mcsharpBitMaskgetStopsendStop.match(mcsharp_mask_getStopsendStop)))
            return;
        this.mcsharpQueuegetStop.wakeup();
    }

    /// <summary>
    /// Queues a stop message and sets the pending bit only when the queue was empty, then scans for
    /// a waiter.
    /// </summary>
    [OneWay]public void mcsharpChannelsendStop() {
        lock(this.mcsharpQueuegetStop)
        {
            this.sendStop.Enqueue(new object[0]);
            if (!(this.mcsharpBitMaskgetStopsendStop.match(mcsharp_mask_sendStop))) {
                this.mcsharpBitMaskgetStopsendStop.set(mcsharp_mask_sendStop);
                this.scangetStopsendStop();
            }
        }
    }

    /// <summary>
    /// Consumes one stop message, waiting in mcsharpQueuegetStop if none is pending. The pending
    /// bit is cleared when the queue empties, and the rescan wakes another waiter if messages
    /// remain.
    /// </summary>
    public void mcsharpHandlergetStop() {
        Monitor.Enter(this.mcsharpQueuegetStop);
        bool waiting = this.mcsharpBitMaskgetStopsendStop.match(mcsharp_mask_getStop);
        while (true)
        {
            if (waiting)
            {
                this.mcsharpQueuegetStop.yield(this.mcsharpQueuegetStop);
                if (this.mcsharpQueuegetStop.empty) {
                    this.mcsharpBitMaskgetStopsendStop.clear(mcsharp_mask_getStop);
                }
            }
            if ((this.mcsharpBitMaskgetStopsendStop.match(mcsharp_mask_sendStop)))
            {
                this.sendStop.Dequeue();
                if (this.sendStop.Count==0) {
                    this.mcsharpBitMaskgetStopsendStop.clear(mcsharp_mask_sendStop);
                }
                this.scangetStopsendStop();
                Monitor.Exit(this.mcsharpQueuegetStop);
                return;
            }
            this.mcsharpBitMaskgetStopsendStop.set(mcsharp_mask_getStop);
            waiting = true;
        }
    }

    // MCSharp-specific data declarations

    public channel sendStop;
    public handler getStop;

    private const int mcsharp_mask_getStop = 0x1;
    private const int mcsharp_mask_sendStop = 0x2;
    private const int mcsharp_mask_getStopsendStop = 0x3;

    [NonSerialized]
        private ThreadQ mcsharpQueuegetStop;
    [NonSerialized]
        private BitMask mcsharpBitMaskgetStopsendStop = new BitMask();

    // MCSharp-specific serialization constructors and methods

    public Quicksort() {
        // Registers the object and creates its channel, handler and wait queue.
        mcsharp_initiate();
    }
    public Quicksort(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        Serialization.UnPack(info, context, this);
    }

    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        Serialization.Pack(info, context, this);
    }

    // MCSharp-specific generated code

    public void mcsharp_initiate()
    {
        int mcsharp_object_id;
        lock(CommExec.Objects)
        {
            // The id is Count+1 under the lock, so the objects are numbered 1, 2, 3 in order of
            // creation.
            mcsharp_object_id = CommExec.Objects.Count+1;
            CommExec.Objects.Add(mcsharp_object_id,this);
        }
        this.sendStop = new channel(this,mcsharp_object_id,"mcsharpChannelsendStop");
        this.mcsharpQueuegetStop = new ThreadQ();
        this.getStop= new handler(this,mcsharp_object_id,"mcsharpHandlergetStop");
    }

}
