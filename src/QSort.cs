/*
 * Sorts an int array in place in parallel with quicksort. Each call to quicksort starts a thread
 * that partitions its range while the range is larger than THRESHOLD. On each pass it hands the
 * smaller side to a new QSort on another thread and keeps the larger side, then finishes its
 * leftover range with local_quicksort. Children report completion through this object's sendStop
 * channel, and getStop blocks until one such message is queued. When every child has reported, the
 * thread sends one message on the channel it was given.
 */
using System;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using MCSharp;

[Serializable]
public class QSort : System.Runtime.Serialization.ISerializable
{
    /// <summary>
    /// Every spawned child gets this object's sendStop as its completion channel, so slaveCount
    /// counts how many getStop waits are needed before this thread may report on c.
    /// </summary>
    private void mcsharpquicksortBody(int begin, int end, int [] x, channel c, int THRESHOLD) {
      int i, j;
      int pivot,temp;
      int slaveCount = 0;

      // Empty or one-element ranges still send on c, because the caller waits for exactly one
      // message per spawned sort.
      if(begin >= end)
        {
         c.Send(new object[0]);
         return ;
        }

      // With THRESHOLD 0, any range of two or more elements keeps splitting, so a thread is
      // spawned for nearly every partition.
      while(end-begin > THRESHOLD)
        {
         // Same partition scheme as local_quicksort: once the swap after the loop is done, x[j]
         // holds the pivot in its final place.
         pivot = x[begin];
         i = begin + 1;
         j = end ;

         while(x[i] <= pivot && i < end) i = i + 1 ;
         while(x[j] > pivot) j = j - 1 ;

         while(i < j)
           {
            temp = x[j];
            x[j] = x[i];
            x[i] = temp;

            do i++ ; while(x[i] <= pivot) ;
            do j-- ; while(x[j] > pivot) ;
           } 

         temp = x[j];
         x[j] = x[begin];
         x[begin] = temp;

         /* Note that slave threads to do quicksort are created only if 
            the size of the array to sort is larger than THRESHOLD, 
            which defines the unit of tasks.  */

         if(j-begin < end-j)
           {
            // The smaller side goes to a child and this thread keeps the larger one. For begin=0,
            // end=99 and j=30, the child sorts 0..29 and the loop continues on 31..99.
            QSort qs = new QSort();
            qs.quicksort(begin, j-1, x, sendStop, THRESHOLD);
            slaveCount++ ;
            begin = j+1 ;
           } 
         else 
           {
            QSort qs = new QSort();
            qs.quicksort(j+1, end, x, sendStop, THRESHOLD);
            slaveCount++ ;
            end = j-1 ;
           } 
        }

      // What is left here is at most THRESHOLD+1 elements wide and is sorted on this thread.
      local_quicksort(begin, end, x);

      // wait for all the children to terminate
      for(int l=0; l<slaveCount; l++)
        getStop.Get(new object[0]);

      // Sent only after every child has reported, so the parent knows the whole range begin..end
      // is sorted.
      c.Send(new object[0]);
    }

    /// <summary>
    /// Returns as soon as the thread starts; the only sign that sorting is finished is the message
    /// that arrives on c.
    /// </summary>
    public void quicksort(int begin, int end, int [] x, channel c, int THRESHOLD) {
        Thread t = new Thread (new
        ThreadStart((new McsharpPrivateClassquicksort
                     (this,begin,end,x,c,THRESHOLD)
                     ).run));
        t.Start();
    }
      /// <summary>
      /// Holds the call's arguments so that run can pass them to mcsharpquicksortBody on the new
      /// thread.
      /// </summary>
      private class McsharpPrivateClassquicksort {
        private QSort parent;
        private int begin;
        private int end;
        private int [] x;
        private channel c;
        private int THRESHOLD;
        public McsharpPrivateClassquicksort(QSort parent, int begin, int end, int [] x, channel c, int THRESHOLD) {
        this.parent = parent;
        this.begin = begin;
        this.end = end;
        this.x = x;
        this.c = c;
        this.THRESHOLD = THRESHOLD;
      }
      public void run() {
        ThreadManager.SetThreadAffinityMask();
        parent.mcsharpquicksortBody(begin,end,x,c,THRESHOLD);
      }
    }

     /// <summary>
     /// Wakes a getStop waiter only when both bits are set, meaning a caller is waiting and a
     /// message is pending.
     /// </summary>
     private void scangetStopsendStop() {
       if (!(this.mcsharpBitMaskgetStopsendStop.match(mcsharp_mask_getStopsendStop)))
         return;
       this.mcsharpQueuegetStop.wakeup();
     }

    /// <summary>
    /// Queues one stop message under the queue's lock. The bit is set and the scan run only when
    /// this message turns the queue from empty to non-empty.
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
    /// Takes one queued sendStop message, or blocks until one is queued. The getStop bit records
    /// that callers are waiting.
    /// </summary>
    public void mcsharpHandlergetStop() {
     Monitor.Enter(this.mcsharpQueuegetStop);
     bool waiting = this.mcsharpBitMaskgetStopsendStop.match(mcsharp_mask_getStop);
     while (true)
      {
      if (waiting)
      {
        // Waits in mcsharpQueuegetStop, the queue that scangetStopsendStop wakes. The getStop bit
        // is cleared once no waiter is left in it.
        this.mcsharpQueuegetStop.yield(this.mcsharpQueuegetStop);
        if (this.mcsharpQueuegetStop.empty){ 
          this.mcsharpBitMaskgetStopsendStop.clear(mcsharp_mask_getStop); 
        }
      }
      if  ((this.mcsharpBitMaskgetStopsendStop.match(mcsharp_mask_sendStop)))
      {
      this.sendStop.Dequeue();
      if (this.sendStop.Count==0) {
        this.mcsharpBitMaskgetStopsendStop.clear(mcsharp_mask_sendStop);
      }
      // Rescans after consuming, so another waiter is woken if messages remain.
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

    /// <summary>
    /// Bit 0x1 marks waiting getStop callers, 0x2 marks pending sendStop messages, and 0x3 means
    /// both.
    /// </summary>
    private const int mcsharp_mask_getStop = 0x1;
    private const int mcsharp_mask_sendStop = 0x2;
    private const int mcsharp_mask_getStopsendStop = 0x3;

    [NonSerialized]
        private ThreadQ mcsharpQueuegetStop;
    [NonSerialized]
        private BitMask mcsharpBitMaskgetStopsendStop = new BitMask();

    // MCSharp-specific serialization constructors and methods

    public QSort() {
        mcsharp_initiate();
    }
    /// <summary>
    /// Does not call mcsharp_initiate; the object's state comes from Serialization.UnPack.
    /// </summary>
    public QSort(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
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
            // Ids start at 1 and are assigned under the lock. The first registered object gets 1
            // and the next gets 2.
            mcsharp_object_id = CommExec.Objects.Count+1;
            CommExec.Objects.Add(mcsharp_object_id,this);
        }
        this.sendStop = new channel(this,mcsharp_object_id,"mcsharpChannelsendStop");
        this.mcsharpQueuegetStop = new ThreadQ();
        this.getStop= new handler(this,mcsharp_object_id,"mcsharpHandlergetStop");
    }

    // Original source code follows

   public static void local_quicksort(int begin, int end, int [] x) {
      int i, j;
      int pivot,temp;
      if(begin >= end) 
        return ;
      // Trace on [5,3,8,1,9]: i stops at 2 and j at 3, so they swap to [5,3,1,8,9]. Then i moves
      // to 3 and j to 2, the loop ends, and swapping x[2] with x[0] gives [1,3,5,8,9].
      pivot = x[begin];
      i = begin + 1;
      j = end ;
      while(x[i] <= pivot && i < end) i = i + 1 ;
      while(x[j] > pivot) j = j - 1 ;
      while(i < j)
      {
        temp = x[j];
        x[j] = x[i];
        x[i] = temp;
        do i++ ; while(x[i] <= pivot) ;
        do j-- ; while(x[j] > pivot) ;
      } 
      temp = x[j];
      x[j] = x[begin];
      x[begin] = temp;
      // Both sides exclude j, because the pivot is already in its final place.
      local_quicksort(begin, j-1, x);
      local_quicksort(j+1, end, x);
    }

}
