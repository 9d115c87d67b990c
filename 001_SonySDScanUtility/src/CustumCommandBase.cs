/*
 * Abstract command handler over the shared byte areas. It exposes IsSupport to test a command
 * number, ExecuteCmd to run one, a settable StopRequest flag, and a Dispose that does nothing
 * unless overridden.
 */
using System;

namespace Sony.SDScanUtility
{
    public abstract class CustumCommandBase : CommandBase, IDisposable
    {
        public abstract bool StopRequest
        {
            get;
            set;
        }

        public abstract bool IsSupport(int command);
        public abstract void ExecuteCmd(int command);
        public CustumCommandBase(byte[][] FileDataList)
            : base(FileDataList)
        {

        }
        public virtual void Dispose()
        {
        }
    }

}
