/*
 * Turns time into counts of fixed sleeps, and waits by sleeping SpinTime milliseconds at a time,
 * either a set number of times or until a condition holds. FromTime rounds up, so spins times
 * SpinTime is at least the requested time. It maps negative milliseconds to -1, which SpinWait
 * treats as no limit. The shared static SpinTime is read at every division and every sleep, so
 * changing it affects waits already in progress on any thread.
 */
using System;

namespace System.Threading
{
    /// <summary>
    /// Provides methods to spinwait a <see cref="System.Threading.Thread"/> without
    /// wasting CPU resources.
    /// </summary>
    public static class Spins
    {
        /// <summary>
        /// Indicates the default amount of <see cref="SpinTime"/> if not otherwise set.
        /// </summary>
        public const int DefaultSpinTime = 10;

        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, to sleep in each
        /// loop iteration.
        /// </summary>
        /// <remarks>
        /// The default value is 10 milliseconds.
        /// </remarks>
        public static int SpinTime = 10;

        /// <summary>
        /// Transforms an amount of time in milliseconds to an amount of 
        /// spins, based on the <see cref="SpinTime"/> property.
        /// </summary>
        /// <param name="milliseconds">The amount of time in milliseconds.</param>
        /// <returns>The closest amount of spins.</returns>
        /// <remarks>
        /// Computes the number of iterations that will be executed while
        /// waiting until a <see cref="Thread"/> times out after the specified
        /// time.
        /// 
        /// If <paramref name="milliseconds"/> is negative, will return -1.
        /// </remarks>
        public static int FromTime ( int milliseconds )
        {
            // Negative input becomes -1 so the result can go straight to SpinWait as an unlimited
            // wait; zero gives zero spins.
            if (milliseconds < 0)
            {
                return -1;
            }

            // With SpinTime 10, 25 ms gives 2.5, which rounds up to 3 spins, and 30 ms gives
            // exactly 3.
            return (int)Math.Ceiling ( (double)milliseconds / (double)Spins.SpinTime );
        }

        /// <summary>
        /// Transforms an amount of time as a <see cref="TimeSpan"/> to an amount 
        /// of spins, based on the <see cref="SpinTime"/> property.
        /// </summary>
        /// <param name="timeSpan">The amount of time.</param>
        /// <returns>The closest amount of spins.</returns>
        public static int FromTime ( TimeSpan timeSpan )
        {
            // Fractions of a millisecond are rounded up first, so 0.4 ms becomes 1 ms and then 1
            // spin. A span between -1 and 0 ms, such as -0.5 ms, rounds to 0 and gives 0 spins
            // rather than -1.
            return Spins.FromTime ( (int)Math.Ceiling ( timeSpan.TotalMilliseconds ) );
        }

        /// <summary>Suspends the current <see cref="Thread"/> for the current value indicated
        /// by the <see cref="SpinTime"/> property, no more than <paramref name="spins"/> times.
        /// </summary>
        /// <remarks>
        /// If your spin is supposed to run forever, set <paramref name="spins"/> to -1
        /// (infinite).
        /// </remarks>
        /// <param name="thread">The thread.</param>
        /// <param name="spins">The maximum amount of spins to execute.</param>
        /// <returns>The number of times the <see cref="Thread"/> was spun.</returns>
        public static int SpinWait ( this Thread thread, int spins )
        {
            // A predicate that is never true turns this into a plain bounded wait, or an endless
            // one when spins is -1.
            return thread.SpinWait ( spins, () => false );
        }

        /// <summary>
        /// Suspends the current <see cref="Thread"/> for the current value indicated
        /// by the <see cref="SpinTime"/> property until a given
        /// <paramref name="overridePredicate"/> becomes true, but no more than
        /// <paramref name="spins"/> times.
        /// </summary>
        /// <param name="thread">The thread.</param>
        /// <param name="spins">The maximum amount of spins to execute.</param>
        /// <param name="overridePredicate">A condition which will allow
        /// the spin to forcibly exit when it becomes true.</param>
        /// <returns>The number of times the <see cref="Thread"/> was spun,
        /// which is equal to the maximum spins if the condition did not become
        /// true before the last spin.</returns>
        /// <remarks>
        /// <para>
        /// If your spin is supposed to run until the condition becomes true, set
        /// <paramref name="spins"/> to -1 (infinite).
        /// </para>
        /// <para>
        /// The <paramref name="overridePredicate"/> parameter allows you to forcibly break out of the waiting,
        /// regardless of the spin time, if your condition becomes <c>true</c>.
        /// </para>
        /// </remarks>
        public static int SpinWait ( this Thread thread, int spins, Func<bool> overridePredicate )
        {
            int iterations = 0;
            // Only -1 means unlimited; any other negative count fails the loop test at once and
            // returns 0.
            if (spins == -1)
            {
                // The predicate is tested before each sleep, so a condition that is already true
                // returns 0 without sleeping, and one that becomes true is noticed at most one
                // SpinTime late. With -1 and a predicate that never turns true, this loop does not
                // end.
                while (!overridePredicate())
                {
                    Thread.Sleep ( Spins.SpinTime );
                    iterations++;
                }
            }
            else
            {
                while (iterations < spins && !overridePredicate())
                {
                    Thread.Sleep ( Spins.SpinTime );
                    iterations++;
                }
            }

            // The count equals spins when the limit was reached, for example 3 for spins 3 when
            // the predicate stayed false; a smaller count means the predicate ended the wait.
            return iterations;
        }
    }
}
