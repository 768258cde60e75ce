// Stand-in for the FT Optix host's part: sets the four model variables and the mail account's
// password from the setting EmailPassword in Example.exe.config, creates the project's email
// NetLogic and calls its exported SendEmail.
using System;
using System.Configuration;
using FTOptix.HMIProject;
using UAManagedCore;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 7)
        {
            Console.WriteLine("usage: Example.exe REPLYTO SUBJECT BODY LEVEL PUMPOK VALVEOK TESTING");
            return 1;
        }
        Project.Current.GetVariable("Model/Level").Value = new UAValue(args[3]);
        Project.Current.GetVariable("Model/PumpOK").Value = new UAValue(args[4]);
        Project.Current.GetVariable("Model/ValveOK").Value = new UAValue(args[5]);
        Project.Current.GetVariable("Model/Testing").Value = new UAValue(args[6]);
        Project.Current.GetVariable("Model/EmailPassword").Value = new UAValue(ConfigurationManager.AppSettings["EmailPassword"]);
        new email().SendEmail(args[0], args[1], args[2]);
        return 0;
    }
}
