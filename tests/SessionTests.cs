/*
 * Tests the session containers with a counting session factory and a clock that moves only when
 * told to. PerishableSessionContainer looks up parameters by key in a repository that
 * ConnectionScope fills and empties. LegacyPerishableSessionContainer matches sessions by the
 * ConnectionParameters themselves. Both hand out reference sessions that wrap one shared
 * DeviceSession. WithClock installs ManualClock as the process-wide TimeProvider, and
 * TakeDuringPurge uses its one-shot Reading hook to ask for a session just as the purge reads the
 * clock, so the tests can check that the idle session is disposed and the racing caller gets a new
 * one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Common.Concurrency;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Common.Session;
using Xunit;

namespace Lantedor.DeviceIntegration.Protocol.Common.Tests
{
    /// <summary>
    /// Exposes the underlying DeviceSession, so a test can compare the sessions behind two
    /// references with Assert.Same.
    /// </summary>
    public interface IDeviceSession : IDisposable
    {
        DeviceSession Device { get; }
    }

    /// <summary>
    /// The device session that the host's factory creates once per key.
    /// </summary>
    public sealed class DeviceSession : IDeviceSession
    {
        public DeviceSession Device => this;

        public bool IsDisposed { get; private set; }

        public void Dispose() => IsDisposed = true;
    }

    /// <summary>
    /// Hands perishableSession to ReferenceSession and keeps the wrapped session's device, so
    /// references built over one session reach the same DeviceSession.
    /// </summary>
    sealed class DeviceSessionReference : ReferenceSession<IDeviceSession>, IDeviceSession
    {
        public DeviceSessionReference(IDeviceSession session, IPerishableSession<IDeviceSession> perishableSession) : base(perishableSession)
        {
            Device = session.Device;
        }

        public DeviceSession Device { get; }
    }

    sealed class DeviceSessionFactory : ISessionFactory<IDeviceSession>
    {
        public int Created { get; private set; }

        public bool Unreachable { get; set; }

        /// <summary>
        /// Throws before counting when Unreachable is set, so a failed attempt leaves Created
        /// unchanged; otherwise each call makes a new DeviceSession.
        /// </summary>
        public IDeviceSession CreateSession(ConnectionParameters connectionParameters)
        {
            if (Unreachable)
            {
                throw new InvalidOperationException("The device is unreachable.");
            }
            Created++;
            return new DeviceSession();
        }

        public IDeviceSession CreateReferenceSession(IDeviceSession internalSession, IPerishableSession<IDeviceSession> perishableSession) =>
            new DeviceSessionReference(internalSession, perishableSession);
    }

    sealed class ManualClock : Lantedor.Diagnostics.Timing.TimeProvider
    {
        /// <summary>
        /// Holds the pending Reading action until a read of UtcNow takes it.
        /// </summary>
        Action m_reading;

        public DateTime Now { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Runs once, at the next read of the clock.
        /// </summary>
        public Action Reading { set => m_reading = value; }

        public override DateTime UtcNow
        {
            get
            {
                // Interlocked.Exchange takes and clears the action in one step, so if several
                // threads read the clock only one of them runs it. It runs before Now is returned,
                // so that read already sees any change the action makes to Now.
                Interlocked.Exchange(ref m_reading, null)?.Invoke();
                return Now;
            }
        }
    }

    /// <summary>
    /// One class, so that the tests that replace the process clock never run side by side.
    /// </summary>
    public class SessionTests
    {
        static readonly TimeSpan s_inactivityTimeout = TimeSpan.FromMilliseconds(50);

        static ConnectionParameters Camera() => new ConnectionParameters { HostAddress = "camera.local", CommandPort = 80, Password = Device.Secure("secret") };

        /// <summary>
        /// Polls at the inactivity timeout for up to 100 rounds, about 5 seconds, and returns
        /// without failing; the caller's next assertion reports a condition that never came true.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(s_inactivityTimeout);
            }
        }

        /// <summary>
        /// Moves the clock past the timeout when the purge reads it, that is after the purge has read
        /// a session's abandoned time, and there lets a caller on another thread take a session.
        /// </summary>
        static TSession TakeDuringPurge<TSession>(ManualClock clock, Func<TSession> take)
        {
            Task<TSession> taken = null;
            // The hook runs on the thread reading the clock. It moves Now a minute ahead, far past
            // the 50 ms timeout, starts the take on its own thread, and waits up to 200 ms for it
            // before that read returns.
            clock.Reading = () =>
            {
                clock.Now += TimeSpan.FromMinutes(1);
                taken = Task.Factory.StartNew(take, TaskCreationOptions.LongRunning);
                taken.Wait(s_inactivityTimeout * 4);
            };
            // taken is set by the hook on another thread, hence Volatile.Read. Result then blocks
            // until the take finishes and rethrows any failure wrapped in an AggregateException.
            WaitFor(() => Volatile.Read(ref taken) != null);
            return taken.Result;
        }

        /// <summary>
        /// Runs the test with a clock that only moves when told to.
        /// </summary>
        static void WithClock(Action<ManualClock> test)
        {
            var clock = new ManualClock();
            var previous = Lantedor.Diagnostics.Timing.TimeProvider.Current;
            // Restored in finally, so a failing test cannot leave its clock in place for the next
            // test.
            Lantedor.Diagnostics.Timing.TimeProvider.Current = clock;
            try
            {
                test(clock);
            }
            finally
            {
                Lantedor.Diagnostics.Timing.TimeProvider.Current = previous;
            }
        }

        [Fact]
        public void ConnectionScope_SharesOneSessionPerKey_AndPurgesItWhenItEnds()
        {
            var repository = new ConcurrentDictionaryWrapper<ISessionKey, ConnectionParameters>();
            var factory = new DeviceSessionFactory();
            // With TimeSpan.MaxValue as the timeout, idle time plays no part here, so ending the
            // scope is what removes the session.
            using var container = new PerishableSessionContainer<IDeviceSession>(repository, factory, new SessionConfiguration(TimeSpan.MaxValue));
            var key = new GuidSessionKey();
            DeviceSession device;
            // Before the scope registers parameters, the key has none in the repository, and the
            // test expects ArgumentException.
            Assert.Throws<ArgumentException>(() => container.GetOrCreateSession(key));

            using (var scope = new ConnectionScope<IDeviceSession>(key, container, repository))
            {
                scope.RegisterConnectionParameters(Camera());
                using var first = container.GetOrCreateSession(key);
                using var second = container.GetOrCreateSession(key);
                device = first.Device;
                Assert.Same(device, second.Device);
                // Two references, one device, and the factory ran only once.
                Assert.Equal(1, factory.Created);
            }

            // Ending the scope disposed the device and removed the key's parameters, leaving the
            // repository empty.
            Assert.True(device.IsDisposed);
            Assert.Equal(0, repository.Count);
        }

        [Fact]
        public void Container_PurgesAnIdleSessionByTheClock_AndKeepsAReferencedOne() => WithClock(clock =>
        {
            var repository = new ConcurrentDictionaryWrapper<ISessionKey, ConnectionParameters>();
            using var container = new PerishableSessionContainer<IDeviceSession>(repository, new DeviceSessionFactory(), new SessionConfiguration(s_inactivityTimeout));
            ISessionKey idleKey = new GuidSessionKey(), heldKey = new GuidSessionKey();
            repository.TryAdd(idleKey, Camera());
            repository.TryAdd(heldKey, Camera());
            // held stays open for the whole test, while the idle key's only reference is disposed
            // right away.
            using var held = container.GetOrCreateSession(heldKey);
            DeviceSession idle;
            using (var reference = container.GetOrCreateSession(idleKey))
            {
                idle = reference.Device;
            }

            // Four timeouts of real time pass, but the test clock has not moved, so the idle
            // session must still be alive.
            Thread.Sleep(s_inactivityTimeout * 4);
            Assert.False(idle.IsDisposed);

            // The purge must dispose the idle device and leave the held one open, and the caller
            // racing it must get a new device rather than the one being purged.
            using var racing = TakeDuringPurge(clock, () => container.GetOrCreateSession(idleKey));
            WaitFor(() => idle.IsDisposed);
            Assert.True(idle.IsDisposed);
            Assert.False(held.Device.IsDisposed);
            Assert.NotSame(idle, racing.Device);
        });

        [Fact]
        public void LegacyContainer_SharesBySameParameters_AndPurgesAnIdleSession() => WithClock(clock =>
        {
            var factory = new DeviceSessionFactory();
            using var container = new LegacyPerishableSessionContainer<IDeviceSession>(factory, s_inactivityTimeout);
            var parameters = Camera();
            DeviceSession device;
            factory.Unreachable = true;
            // The factory's exception reaches the caller and Created stays at 0, so the next call
            // creates the only session.
            Assert.Throws<InvalidOperationException>(() => container.GetOrCreateSession(parameters));
            factory.Unreachable = false;

            using (var first = container.GetOrCreateSession(parameters))
            using (var second = container.GetOrCreateSession((ConnectionParameters)parameters.Clone()))
            {
                device = first.Device;
                Assert.Same(device, second.Device);
            }
            Assert.Equal(1, factory.Created);

            // With no reference left, moving the clock past the timeout lets the purge dispose the
            // device, and the racing call gets a new one.
            using var racing = TakeDuringPurge(clock, () => container.GetOrCreateSession(parameters));
            WaitFor(() => device.IsDisposed);
            Assert.True(device.IsDisposed);
            Assert.NotSame(device, racing.Device);
        });
    }
}
