// Stand-in for the phone: starts the app and reads one command a line from standard input,
// printing the screen after each. Settings: SELRIVIO_DATA_DIR (the phone's data folder),
// SELRIVIO_SERVER (where every outside address points, e.g. http://127.0.0.1:5080),
// SELRIVIO_LOCATION ("lat,lng" of the device), SELRIVIO_PHOTO (the picture camera and gallery give).
using System;

namespace SelriVio.Phone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataDir = Environment.GetEnvironmentVariable("SELRIVIO_DATA_DIR") ?? System.IO.Path.GetFullPath("phone-data");
            using (var phone = new Phone(dataDir, Environment.GetEnvironmentVariable("SELRIVIO_SERVER"), Environment.GetEnvironmentVariable("SELRIVIO_LOCATION"), Console.Out))
            {
                Console.WriteLine(phone.Start());
                string line;
                while (!phone.IsClosed && (line = Console.ReadLine()) != null)
                {
                    Console.WriteLine("> " + line);
                    Console.WriteLine(phone.Do(line));
                }
            }
        }
    }
}
