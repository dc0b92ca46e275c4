// ReSharper disable once CheckNamespace
namespace Lornetec.Office.PowerPoint {
    /// <summary>
    /// Immutable snapshot of one presentation's state; each field is set once by the constructor
    /// and cannot change afterwards.
    /// </summary>
    public class PowerPointPresentation {
        public readonly string FullName;

        public readonly string Name;

        public readonly bool ProtectedView;

        public readonly bool ReadOnly;

        public readonly bool Active;

        public readonly bool Saved;

        public readonly int SlideCount;

        public readonly string PowerPointVersion;

        /// <summary>
        /// Arguments are stored as given with no validation, so null names or a negative slide
        /// count pass straight through.
        /// </summary>
        public PowerPointPresentation(string fullName, string name, bool protectedView, bool readOnly, bool active, bool saved, int slideCount, string powerPointVersion) {
            FullName = fullName;
            Name = name;
            ProtectedView = protectedView;
            ReadOnly = readOnly;
            Active = active;
            Saved = saved;
            SlideCount = slideCount;
            PowerPointVersion = powerPointVersion;
        }
    }
}
