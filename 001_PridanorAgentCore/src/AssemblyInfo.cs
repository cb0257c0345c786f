using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Agent.Tests")]
[assembly: InternalsVisibleTo("Device.Tests")]
[assembly: InternalsVisibleTo("Fetch.Tests")]
