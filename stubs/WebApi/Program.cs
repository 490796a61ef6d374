// Starts the web API stand-in on http://127.0.0.1:5080, or on the address given with --urls.
using Stubs.WebApi;

SchoolServer.Create(args, out _).Run();
