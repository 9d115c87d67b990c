// Stand-in for the Windows service control manager and for Windows' device-change broadcast, for
// the GUI on Linux under Mono, where ServiceController throws NotImplementedException, a named
// mutex or memory-mapped file is shared inside one process only, and no WM_DEVICECHANGE is sent.
//
// - ServiceController and ServiceControllerStatus, with only the members the GUI calls. The service
//   is the exe named after the service beside the program; its first use starts it inside this
//   process, the way mono-service does (ServiceBase's RunService callback, then the exe's entry
//   point), as Windows starts this Automatic service.
// - From the same first use on, drive folders ("X:") appearing in or leaving the working directory
//   are broadcast to the program's top-level forms as WM_DEVICECHANGE with a DEV_BROADCAST_VOLUME.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4,
    }

    public class ServiceController : ComponentModel.Component
    {
        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; set; }

        public ServiceControllerStatus Status
        {
            get { return ServiceHost.IsRunning(ServiceName) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public void ExecuteCommand(int command)
        {
            ServiceHost.Call(ServiceName, "OnCustomCommand", command);
        }

        public void Start()
        {
            ServiceHost.Start(ServiceName);
        }

        public void Stop()
        {
            ServiceHost.Stop(ServiceName);
        }
    }

    /// <summary>
    /// The services hosted in this process, by service name, and whether each is running.
    /// </summary>
    internal static class ServiceHost
    {
        private static readonly Dictionary<string, ServiceBase> Services = new Dictionary<string, ServiceBase>();
        private static readonly HashSet<string> Running = new HashSet<string>();
        private static readonly HashSet<string> Loaded = new HashSet<string>();

        public static bool IsRunning(string name)
        {
            lock (Services)
            {
                Find(name);
                return Running.Contains(name);
            }
        }

        public static void Stop(string name)
        {
            Call(name, "OnStop");
            lock (Services)
            {
                Running.Remove(name);
            }
        }

        public static void Start(string name)
        {
            lock (Services)
            {
                if (!Running.Contains(name))
                {
                    Invoke(Find(name), "OnStart", new object[] { new string[0] });
                    Running.Add(name);
                }
            }
        }

        public static void Call(string name, string method, params object[] args)
        {
            ServiceBase service;
            lock (Services)
            {
                service = Find(name);
                if (!Running.Contains(name))
                {
                    throw new InvalidOperationException("Cannot control " + name + " service on computer '.'.");
                }
            }
            Invoke(service, method, args);
        }

        /// <summary>
        /// The service of that name, loaded and started on first use; an unknown service throws as
        /// the real ServiceController does.
        /// </summary>
        private static ServiceBase Find(string name)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe");
            if (!Loaded.Contains(name) && File.Exists(path))
            {
                Loaded.Add(name);
                FieldInfo field = typeof(ServiceBase).GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic);
                Action<ServiceBase[]> run = Run;
                field.SetValue(null, Delegate.CreateDelegate(field.FieldType, run.Target, run.Method));
                MethodInfo main = Assembly.LoadFrom(path).EntryPoint;
                main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { new string[0] });
                DeviceBroadcast.Start();
            }

            ServiceBase service;
            if (!Services.TryGetValue(name, out service))
            {
                throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
            }
            return service;
        }

        /// <summary>
        /// ServiceBase.Run hands its services here; each is started.
        /// </summary>
        private static void Run(ServiceBase[] services)
        {
            foreach (ServiceBase service in services)
            {
                Services[service.ServiceName] = service;
                Start(service.ServiceName);
            }
        }

        private static void Invoke(ServiceBase service, string method, object[] args)
        {
            try
            {
                typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }

    /// <summary>
    /// Watches the working directory for drive folders and broadcasts their arrival and removal.
    /// </summary>
    internal static class DeviceBroadcast
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 0x00000002;
        private const int PollingInterval = 200;

        public static void Start()
        {
            Thread watcher = new Thread(Watch) { IsBackground = true, Name = "DeviceBroadcast" };
            watcher.Start();
        }

        /// <summary>
        /// Unit mask of the drive folders present now: bit 0 is A:.
        /// </summary>
        private static int Drives()
        {
            int mask = 0;
            for (int i = 0; i < 26; i++)
            {
                if (Directory.Exists((char)('A' + i) + ":"))
                {
                    mask |= 1 << i;
                }
            }
            return mask;
        }

        private static void Watch()
        {
            int drives = Drives();
            while (true)
            {
                Thread.Sleep(PollingInterval);
                int now = Drives();
                Send(DBT_DEVICEARRIVAL, now & ~drives);
                Send(DBT_DEVICEREMOVECOMPLETE, drives & ~now);
                drives = now;
            }
        }

        private static Form[] TopLevelForms()
        {
            while (true)
            {
                try
                {
                    return Application.OpenForms.Cast<Form>().Where(form => form.TopLevel).ToArray();
                }
                catch (InvalidOperationException)
                {
                    // A form opened or closed meanwhile: the list is taken again.
                }
            }
        }

        private static void Send(int dbtEvent, int unitMask)
        {
            if (unitMask == 0)
            {
                return;
            }

            // DEV_BROADCAST_VOLUME: dbcv_size, dbcv_devicetype, dbcv_reserved, dbcv_unitmask, dbcv_flags.
            IntPtr volume = Marshal.AllocHGlobal(20);
            try
            {
                Marshal.WriteInt32(volume, 0, 20);
                Marshal.WriteInt32(volume, 4, DBT_DEVTYP_VOLUME);
                Marshal.WriteInt32(volume, 8, 0);
                Marshal.WriteInt32(volume, 12, unitMask);
                Marshal.WriteInt16(volume, 16, 0);

                MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (Form form in TopLevelForms())
                {
                    try
                    {
                        form.Invoke(new MethodInvoker(() =>
                            wndProc.Invoke(form, new object[] { Message.Create(form.Handle, WM_DEVICECHANGE, (IntPtr)dbtEvent, volume) })));
                    }
                    catch (Exception)
                    {
                        // A form closing meanwhile gets no message.
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(volume);
            }
        }
    }
}
