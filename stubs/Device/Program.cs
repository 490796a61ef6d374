// The stand-in device's start: installs the app, launches it and takes one command a line.
using System;
using System.IO;
using System.Reflection;
using Stubs.Device;

// The app's own data folder, kept between starts of the device.
Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(AppContext.BaseDirectory, "data"));

var device = new Device(Assembly.Load("EvreNixDroid"));
Console.Write(device.Start());
Console.WriteLine("commands: tap TEXT | pick TITLE ITEM | type PLACEHOLDER TEXT | back | open | alarm | boot | notification | quit");
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length > 0)
        Console.Write(device.Do(line.Trim()));
}
