using System.Runtime.CompilerServices;

// The tests (tests/CyleVel.Tests) reach the internal requests, factory and executors.
[assembly: InternalsVisibleTo("CyleVel.Tests")]
