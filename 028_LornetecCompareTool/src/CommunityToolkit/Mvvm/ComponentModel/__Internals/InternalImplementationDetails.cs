#pragma warning disable 1591

#pragma warning disable CA1069
#pragma warning disable CA1822
#pragma warning disable CA1852
#pragma warning disable CA2008
#pragma warning disable CA2208
#pragma warning disable RCS1223

namespace CommunityToolkit.Mvvm.ComponentModel.__Internals
{
    /// <summary>
    /// A type representing a property changing event without a name.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.2.0.0")]
    [global::System.ObsoleteAttribute("This type is not intended to be used directly by user code")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal static class __KnownINotifyPropertyChangingArgs
    {
        /// <summary>
        /// The <see cref="global::System.ComponentModel.PropertyChangingEventArgs"/> instance for <see cref="global::Lornetec.CompareTool.Web.HttpUploader.StartUploadCommand.State"/>.
        /// </summary>
        [global::System.ObsoleteAttribute("This field is not intended to be referenced directly by user code")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly global::System.ComponentModel.PropertyChangingEventArgs State = new global::System.ComponentModel.PropertyChangingEventArgs("State");

        /// <summary>
        /// The <see cref="global::System.ComponentModel.PropertyChangingEventArgs"/> instance for <see cref="global::Lornetec.CompareTool.Web.HttpUploader.StartUploadCommand.TimeEstimate"/>.
        /// </summary>
        [global::System.ObsoleteAttribute("This field is not intended to be referenced directly by user code")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly global::System.ComponentModel.PropertyChangingEventArgs TimeEstimate = new global::System.ComponentModel.PropertyChangingEventArgs("TimeEstimate");
    }

    /// <summary>
    /// A type representing a property changed event without a name.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.2.0.0")]
    [global::System.ObsoleteAttribute("This type is not intended to be used directly by user code")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal static class __KnownINotifyPropertyChangedArgs
    {
        /// <summary>
        /// The <see cref="global::System.ComponentModel.PropertyChangedEventArgs"/> instance for <see cref="global::Lornetec.CompareTool.Web.HttpUploader.StartUploadCommand.State"/>.
        /// </summary>
        [global::System.ObsoleteAttribute("This field is not intended to be referenced directly by user code")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs State = new global::System.ComponentModel.PropertyChangedEventArgs("State");

        /// <summary>
        /// The <see cref="global::System.ComponentModel.PropertyChangedEventArgs"/> instance for <see cref="global::Lornetec.CompareTool.Web.HttpUploader.StartUploadCommand.IsInProgress"/>.
        /// </summary>
        [global::System.ObsoleteAttribute("This field is not intended to be referenced directly by user code")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs IsInProgress = new global::System.ComponentModel.PropertyChangedEventArgs("IsInProgress");

        /// <summary>
        /// The <see cref="global::System.ComponentModel.PropertyChangedEventArgs"/> instance for <see cref="global::Lornetec.CompareTool.Web.HttpUploader.StartUploadCommand.IsFinished"/>.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.ObsoleteAttribute("This field is not intended to be referenced directly by user code")]
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs IsFinished = new global::System.ComponentModel.PropertyChangedEventArgs("IsFinished");

        /// <summary>
        /// The <see cref="global::System.ComponentModel.PropertyChangedEventArgs"/> instance for <see cref="global::Lornetec.CompareTool.Web.HttpUploader.StartUploadCommand.IsFailed"/>.
        /// </summary>
        [global::System.ObsoleteAttribute("This field is not intended to be referenced directly by user code")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs IsFailed = new global::System.ComponentModel.PropertyChangedEventArgs("IsFailed");

        /// <summary>
        /// The <see cref="global::System.ComponentModel.PropertyChangedEventArgs"/> instance for <see cref="global::Lornetec.CompareTool.Web.HttpUploader.StartUploadCommand.IsSucceeded"/>.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.ObsoleteAttribute("This field is not intended to be referenced directly by user code")]
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs IsSucceeded = new global::System.ComponentModel.PropertyChangedEventArgs("IsSucceeded");

        /// <summary>
        /// The <see cref="global::System.ComponentModel.PropertyChangedEventArgs"/> instance for <see cref="global::Lornetec.CompareTool.Web.HttpUploader.StartUploadCommand.TimeEstimate"/>.
        /// </summary>
        [global::System.ObsoleteAttribute("This field is not intended to be referenced directly by user code")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public static readonly global::System.ComponentModel.PropertyChangedEventArgs TimeEstimate = new global::System.ComponentModel.PropertyChangedEventArgs("TimeEstimate");
    }
}
