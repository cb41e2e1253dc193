// The tests (tests/Tests.csproj) use the cloud forwarder, which is internal to this library.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
