using System.Runtime.CompilerServices;

// LicenseActivation, LicenseSnapshot.Activation and the offline validator's store constructor are
// internal: the activation and desktop libraries and the tests reach them.
[assembly: InternalsVisibleTo("Lornetec.Licensing.Activation")]
[assembly: InternalsVisibleTo("Lornetec.Licensing.Desktop")]
[assembly: InternalsVisibleTo("Lornetec.Licensing.Tests")]
