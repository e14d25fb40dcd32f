/*
 * Drives PortScanner's private ping handler through reflection with a failed ping. The
 * PingCompletedEventArgs is built through its non-public constructor, since the type offers none
 * publicly. The static countdown field is swapped for a fresh one-count event, and the test checks
 * that a reply-less completion still signals it. Afterwards it resets the field to null for other
 * tests.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using OneCommander;
using Xunit;

namespace OneCommander.Tests
{
    public class PortScannerTests
    {
        [Fact]
        public void PingThatFailsWithNoReplyStillCountsDown()
        {
            // A ping that ends in an error carries no Reply; the sweep waits for its signal all the same.
            var ctor = typeof(PingCompletedEventArgs).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single();
            // Exception parameters get the ping error, bool parameters get false for not
            // cancelled, and object parameters get an address as user state. Everything else is
            // null, which includes the reply.
            var args = ctor.GetParameters().Select(p => p.ParameterType == typeof(Exception) ? new PingException("unreachable")
                : p.ParameterType == typeof(bool) ? false : p.ParameterType == typeof(object) ? (object)"192.168.1.7" : null).ToArray();
            var countdownField = typeof(PortScanner).GetField("countdown", BindingFlags.NonPublic | BindingFlags.Static);
            // A count of one means a single signal from the handler is enough to set the event.
            var countdown = new CountdownEvent(1);
            countdownField.SetValue(null, countdown);
            try
            {
                // The handler is called with a null sender, so it must rely only on the event
                // arguments.
                typeof(PortScanner).GetMethod("Ping_completed", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new PortScanner(), new object[] { null, ctor.Invoke(args) });
                Assert.True(countdown.IsSet);
            }
            finally
            {
                countdownField.SetValue(null, null);
            }
        }
    }
}
