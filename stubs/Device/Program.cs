// Stand-in for the phone: starts the app and reads a user's commands from standard input,
// printing the screen after each.
using System;
using PhoneStub;

Console.WriteLine(Phone.Start());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line))
        continue;
    Console.WriteLine("> " + line);
    Console.WriteLine(Phone.Execute(line));
}
