// Backend stand-in: a plain replacement for the real MellaTec API server, which cannot be had here.
var i = Array.FindIndex(args, a => a.StartsWith("--urls"));
var url = i < 0 ? null : args[i].Contains('=') ? args[i][(args[i].IndexOf('=') + 1)..] : args.ElementAtOrDefault(i + 1);
ApiServer.Server.Create(url ?? Environment.GetEnvironmentVariable("ASPNETCORE_URLS") ?? "http://127.0.0.1:5080").Run();
