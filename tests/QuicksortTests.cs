using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Xunit;

// One class, so that the tests that set the current folder never run in parallel.
public class QuicksortTests
{
    // Runs body with the current folder set to a fresh temporary folder.
    private static void InTempFolder(Action<string> body)
    {
        string old = Directory.GetCurrentDirectory();
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        try
        {
            Directory.SetCurrentDirectory(dir);
            body(dir);
        }
        finally
        {
            // The old folder is restored before the delete, even when body throws, so later tests
            // never run inside a deleted folder.
            Directory.SetCurrentDirectory(old);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void MainSortsAFileIntoSortedOut()
    {
        // The fixed seed makes the input repeat from run to run, and the range from -50 to 49 over
        // 300 values ensures many duplicates and negatives.
        Random random = new Random(7);
        int[] input = Enumerable.Range(0, 300).Select(k => random.Next(-50, 50)).ToArray();
        InTempFolder(dir =>
        {
            // The input format is a count on the first line, then one value per line.
            File.WriteAllLines("numbers.txt", new[] { input.Length.ToString() }.Concat(input.Select(v => v.ToString())));
            Quicksort.Main(new[] { "4", "numbers.txt" });
            Assert.Equal(input.OrderBy(v => v), File.ReadAllLines("Sorted.out").Select(int.Parse));

            // A line that is not a number fails the run, and the input file is closed all the same.
            File.WriteAllLines("bad.txt", new[] { "3", "5", "x", "1" });
            Assert.Throws<FormatException>(() => Quicksort.Main(new[] { "4", "bad.txt" }));
            // Opening with FileShare.None succeeds only if no handle to the file is still open,
            // which shows the failed run closed it.
            File.Open("bad.txt", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
        });
    }

    [Fact]
    public void MainWithOneArgumentPrintsUsageAndWritesNothing()
    {
        // The real writer is kept so it can be restored, and the StringWriter is still readable
        // after the folder is gone.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        InTempFolder(dir =>
        {
            Console.SetOut(output);
            try
            {
                Quicksort.Main(new[] { "4" });
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.False(File.Exists("Sorted.out"));
        });
        Assert.Contains("Usage: Quicksort.exe", output.ToString());
    }

    [Fact]
    public void QuicksortSortsOnThreadsAndSendsOneMessage()
    {
        int[] x = { 5, -3, 8, 0, 5, -3, 12, 7, -9, 1, 8, 2 };
        Quicksort q = new Quicksort();
        // The threaded sort reports completion through sendStop, and the Get below waits for that
        // message.
        new QSort().quicksort(0, x.Length - 1, x, q.sendStop, 0);
        q.getStop.Get(new object[0]);
        Assert.Equal(new[] { -9, -3, -3, 0, 1, 2, 5, 5, 7, 8, 8, 12 }, x);
        // The queue is empty after one Get, so no extra stop message was left behind.
        Assert.Empty(q.sendStop);

        int[] y = { 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 };
        // Only indices 2 to 7 are sorted: the slice 7,6,5,4,3,2 becomes 2..7, and the outer values
        // 9,8 and 1,0 stay put.
        new QSort().quicksort(2, 7, y, q.sendStop, 0);
        q.getStop.Get(new object[0]);
        Assert.Equal(new[] { 9, 8, 2, 3, 4, 5, 6, 7, 1, 0 }, y);
    }

    [Fact]
    public void LocalQuicksortHandlesPartitionEdgeCases()
    {
        int[][] cases =
        {
            new[] { 1, 2, 3, 4, 5 },
            new[] { 5, 4, 3, 2, 1 },
            new[] { 4, 4, 4, 4 },
            new[] { 2, 1 },
            new[] { 3, -1, 3, 0, -1, 7, 3 },
        };
        foreach (int[] x in cases)
        {
            int[] expected = x.OrderBy(v => v).ToArray();
            QSort.local_quicksort(0, x.Length - 1, x);
            Assert.Equal(expected, x);
        }
    }

    [Fact]
    public void StopChannelQueuesMessagesAndWakesAWaitingGet()
    {
        Quicksort q = new Quicksort();
        for (int k = 0; k < 3; k++)
            q.sendStop.Send(new object[0]);
        for (int k = 0; k < 3; k++)
            q.getStop.Get(new object[0]);
        Assert.Empty(q.sendStop);

        bool returned = false;
        Thread reader = new Thread(() => { q.getStop.Get(new object[0]); returned = true; });
        reader.Start();
        // Waiting until the reader blocks or stops makes the next assertion meaningful: a Get that
        // returned without any message would already show returned as true.
        while ((reader.ThreadState & (ThreadState.WaitSleepJoin | ThreadState.Stopped)) == 0)
            Thread.Sleep(1);
        Assert.False(returned);
        q.sendStop.Send(new object[0]);
        // The one-minute timeout turns a lost wakeup into a failure instead of a hung test run.
        Assert.True(reader.Join(TimeSpan.FromMinutes(1)));
        Assert.True(returned);
    }

    [Fact]
    public void QSortSurvivesABinaryFormatterRoundTrip()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        MemoryStream stream = new MemoryStream();
        formatter.Serialize(stream, new QSort());
        stream.Position = 0;
        QSort copy = (QSort)formatter.Deserialize(stream);
        Assert.NotNull(copy.sendStop);
        Assert.NotNull(copy.getStop);
    }
}
