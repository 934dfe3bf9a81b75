  /*
   * Waits on several WaitHandles by polling. Each round tests every unsignalled handle with a
   * zero-timeout WaitOne, then spins with Spins.SpinWait for Spins.FromTime(10) and adds 10 to a
   * counter. The timeout is therefore compared against that step count, not against measured time.
   * WaitAll reports whether every handle was seen signalled, and WaitAny returns the index of the
   * first signalled handle or WaitTimeout.
   */
  using System;
  using System.Threading;

  namespace System.Threading
  {
    public class WaitHandleEx
    {
      public const int Abandoned = 128;
      public const int WaitTimeout = 258;

      public static bool WaitAll(WaitHandle[] handles)
      {
        // -1 means no limit, because both timeout checks require timeout >= 0.
        return WaitAll(handles, -1);
      }

      public static bool WaitAll(WaitHandle[] handles, TimeSpan timeout)
      {
        // Rounds up, so 1.2 ms becomes 2, and -1 ms stays -1 for an unlimited wait.
        return WaitAll(handles, (Int32)Math.Ceiling(timeout.TotalMilliseconds));
      }

      public static bool WaitAll(WaitHandle[] handles, Int32 timeout)
      {
        Boolean 
          conditionMet = false;

        var counter = 0;

        // Remembers handles already seen signalled so they are not polled again; an auto-reset
        // handle whose signal was consumed here stays counted. An empty array leaves allSignalled
        // true and returns true at once.
        var signalled = new Boolean[handles.Length];

        while (!conditionMet)
        {
          var allSignalled = true;

          for(Int32 index = 0; index < handles.Length; index++)
          {
            if(!signalled[index])
            {
              signalled[index] = handles[index].WaitOne(0);
            }

            if(!signalled[index])
            {
              allSignalled = false;
            }
          }

          // For timeout 25 the counter reaches 10, 20 and 30, and the wait ends at 30. For timeout
          // 0 a single pass runs with no spin.
          if(allSignalled)
          {
            return true;
          }
          else if(timeout >= 0 && counter >= timeout)
          {
            conditionMet = true;
          }
          else
          {
            Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(10));

            counter = counter + 10;
          }
        }
        
        return false;
      }

      public static Int32 WaitAny(WaitHandle[] handles) 
      {
        return WaitAny(handles, -1);
      }

      public static Int32 WaitAny(WaitHandle[] handles, TimeSpan timeout)
      {
        return WaitAny(handles, (Int32)Math.Ceiling(timeout.TotalMilliseconds));
      }

      public static Int32 WaitAny(WaitHandle[] handles, Int32 timeout)
      {
        var counter        = 0;
        var conditionMet   = false;

        while(!conditionMet)
        { 
          for(Int32 index = 0; index < handles.Length; index++)
          {
            // Handles are tested in array order, so within one round the lowest signalled index is
            // returned.
            if(handles[index].WaitOne(0))
            {
              return index;
            }
          }

          Spins.SpinWait(Thread.CurrentThread, Spins.FromTime(10));

          // The counter is checked only after the spin, so even timeout 0 spins once. With an
          // empty array and timeout -1 the loop never ends.
          counter = counter + 10;

          if(timeout >= 0 && counter >= timeout)
          {
            conditionMet = true;
          }
        }

        return WaitHandleEx.WaitTimeout;
      }
    }

    /// <summary>
    /// Exception deriving from ApplicationException that offers the usual message and
    /// inner-exception constructors.
    /// </summary>
    public class WaitHandleCannotBeOpenedException : ApplicationException
    {
      public WaitHandleCannotBeOpenedException()
        : base()
      {
      }

      public WaitHandleCannotBeOpenedException(string message)
        : base(message)
      {        
      }

      public WaitHandleCannotBeOpenedException(string message, Exception innerException)
        : base(message, innerException)
      {        
      }
    }
}
