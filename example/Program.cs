using System;
using UniqueID;

// Usage: dotnet run -- <flags> [seed]. Prints the ID (or the refusal's code), then the UI culture's LCID.
class Program
{
    static void Main(string[] args)
    {
        GetUniqueID uniqueID = new GetUniqueID();
        try
        {
            Console.WriteLine(uniqueID.getUniqueID(int.Parse(args[0]), args.Length > 1 ? args[1] : null));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
        Console.WriteLine(uniqueID.testGetOSName());
    }
}
