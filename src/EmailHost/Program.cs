using System;
using System.ServiceModel;

namespace EmailHost
{
    /// <summary>
    /// Hosts the mail service Email.Message with the endpoint and settings of App.config until
    /// Enter is pressed or the input ends.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (ServiceHost host = new ServiceHost(typeof(Email.Message)))
            {
                host.Open();
                foreach (var endpoint in host.Description.Endpoints)
                {
                    Console.WriteLine("Listening on " + endpoint.Address);
                }
                Console.ReadLine();
                host.Close();
            }
        }
    }
}
