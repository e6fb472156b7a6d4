// Starts the stand-in for the app's web API (see ApiServer.cs) on http://127.0.0.1:5080, or where
// --urls says, with the data in this folder (data.json and logo.png).
using System.IO;

new BelbeTro.Stubs.Server.ApiServer(args, Directory.GetCurrentDirectory()).App.Run();
