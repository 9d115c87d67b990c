namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused }
    public class ServiceController
    {
        public ServiceController() { }
        public ServiceController(string name) { ServiceName = name; }
        public string ServiceName { get; set; }
        public ServiceControllerStatus Status { get { return ServiceControllerStatus.Stopped; } }
        public void ExecuteCommand(int command) { }
        public void Start() { }
        public void Stop() { }
    }
}
