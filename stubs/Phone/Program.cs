// The start of the app here: a stand-in for the phone (see Platform.cs and Phone.cs). It runs the
// real App against the backend stand-in, prints the visible page as text and reads commands.
// Run: dotnet run --project stubs/Phone   (backend: WELVANIA_BACKEND, default http://127.0.0.1:5080;
// the app's files: WELVANIA_DATA, default ~/.welvania-phone)
using WelvaNia.Phone;

var backend = Environment.GetEnvironmentVariable("WELVANIA_BACKEND") ?? "http://127.0.0.1:5080";
var data = Environment.GetEnvironmentVariable("WELVANIA_DATA")
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".welvania-phone");
var phone = new Phone(backend, data);
Console.WriteLine(Phone.Help);
Console.WriteLine();
Console.Write(phone.Screen());
string line;
while (!phone.Closed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    Console.Write(phone.Do(line));
}
