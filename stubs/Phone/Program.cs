/*
 * Runs each console line as a phone command until input ends or Run returns false, printing the
 * screen after each one.
 */
using System;

namespace StandIn
{
    static class Program
    {
        static void Main()
        {
            var phone = new Phone();
            Console.WriteLine($"[phone] commands: {Phone.Commands}");
            Console.Write(phone.Screen());
            string command;
            while ((command = Console.In.ReadLine()) != null)
            {
                Console.WriteLine($"> {command}");
                if (!phone.Run(command))
                    break;
                Console.Write(phone.Screen());
            }
        }
    }
}
