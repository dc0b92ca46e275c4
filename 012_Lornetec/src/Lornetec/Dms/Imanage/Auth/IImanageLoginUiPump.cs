using System;
using System.Threading.Tasks;

namespace Lornetec.Dms.Imanage.Auth {
    // Interface for handling UI pump on iManage - For web Browser to not hang after auth
    public interface IImanageLoginUiPump {
        /// <summary>
        /// Runs an async operation and waits for its result while keeping the UI responsive.
        /// </summary>
        T Run<T>(Func<Task<T>> op);
    }
}
