// Starts the app as the phone's platform would (see PhoneHost.cs): new App(white label), then
// the main loop until it is stopped.
using System;
using System.IO;

var host = new BelbeTro.Stubs.Host.PhoneHost(Path.Combine(AppContext.BaseDirectory, "files"));
host.Start(args.Length > 0 ? args[0] : "");
host.WaitUntilStopped();
