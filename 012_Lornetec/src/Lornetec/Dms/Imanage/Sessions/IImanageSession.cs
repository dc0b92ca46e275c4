/*
 * Describes a disposable connection to one endpoint, identified by endpoint URL and client id.
 */
using System;

namespace Lornetec.Dms.Imanage.Sessions {
    internal interface IImanageSession : IDisposable {
        string EndpointUrl { get; }
        string ClientId { get; }

        bool Connected { get; }
        string UserIdentity { get; }
    }
}
