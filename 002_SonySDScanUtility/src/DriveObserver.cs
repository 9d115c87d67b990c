/*
 * Declares a small value type that bundles a sequence of drive names with two flags. It also
 * declares four parameterless exception types marked serializable, which carry no data beyond
 * their type.
 */
using System;
using System.Collections.Generic;

namespace Sony.SDScanUtility
{
    internal struct DriveCheckArgument
    {
        public IEnumerable<string> Drives;
        public bool Hidden;
        public bool Service;

        /// <summary>
        /// The service flag defaults to false, so a caller passing only the drives and the hidden
        /// flag builds a non-service argument.
        /// </summary>
        public DriveCheckArgument(IEnumerable<string> driveList, bool hidden, bool service = false)
        {
            Drives = driveList;
            Hidden = hidden;
            Service = service;
        }
    }

    /// <summary>
    /// Exception to intentionally crash the application.
    /// </summary>
    [Serializable]
    internal class ApplicationAbordException : Exception
    {
        public ApplicationAbordException() : base() { }
    }

    [Serializable]
    internal class ApplicationCanceledOnProgressException : Exception
    {
        public ApplicationCanceledOnProgressException() : base() { }
    }

    [Serializable]
    internal class ServiceStopException : Exception
    {
        public ServiceStopException() : base() { }
    }

    [Serializable]
    internal class InternalException : Exception
    {
        public InternalException() : base() { }
    }

}
