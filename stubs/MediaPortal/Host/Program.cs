// Stand-in for the MediaPortal host program, which can't be had here. It does MediaPortal's part
// for one window plug-in and no more: it loads the plug-in, shows what ISetupForm gives, and then
//   setup  calls ShowPlugin;
//   open   calls Init and OnPageLoad, then turns each typed key (up, down, left, right, select,
//          menu, d) into an Action for OnAction, and quit into OnPageDestroy and DeInit.
// After each key it prints the window's lists and the properties that the window sets.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MediaPortal.GUI.Library;
using Action = MediaPortal.GUI.Library.Action;

public static class Program
{
    static readonly string[] Properties = { "#header.label", "#account", "#emailSubject", "#emailFrom", "#emailDate", "#subject", "#detailfrom", "#detaildate", "#detailsummary", "#newEmail", "#new_mail" };

    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: MediaPortalHost.exe PLUGIN.dll [setup|open]");
            return 1;
        }
        string plugin = Path.GetFullPath(args[0]);
        // Only the first type that is both a GUIWindow and an ISetupForm is used, and First throws
        // when there is none, while MediaPortal loads every window plug-in it finds.
        Type type = Assembly.LoadFrom(plugin).GetTypes().First(t => typeof(GUIWindow).IsAssignableFrom(t) && typeof(ISetupForm).IsAssignableFrom(t));
        // The skin folder is taken as the folder named skin beside the plug-in, while in
        // MediaPortal it is the folder of the skin the user has chosen.
        GUIGraphicsContext.Skin = Path.Combine(Path.GetDirectoryName(plugin), "skin");
        GUIWindow window = (GUIWindow)Activator.CreateInstance(type);
        ISetupForm setup = (ISetupForm)window;

        string strButtonText, strButtonImage, strButtonImageFocus, strPictureImage;
        bool home = setup.GetHome(out strButtonText, out strButtonImage, out strButtonImageFocus, out strPictureImage);
        Console.WriteLine("plug-in:     " + setup.PluginName());
        Console.WriteLine("description: " + setup.Description());
        Console.WriteLine("author:      " + setup.Author());
        Console.WriteLine("window id:   " + setup.GetWindowId());
        Console.WriteLine("home button: " + (home ? strButtonText : "(none)"));

        string command = args.Length > 1 ? args[1] : "";
        if (command == "setup")
        {
            setup.ShowPlugin();
        }
        if (command != "open")
        {
            return 0;
        }

        if (!window.Init())
        {
            Console.WriteLine("the window's skin did not load");
            return 1;
        }
        window.PageLoad();
        Print(window);
        while (true)
        {
            Console.Write("key> ");
            string key = Console.ReadLine();
            if (key == null || key.Trim() == "quit")
            {
                break;
            }
            Action action = ToAction(key.Trim());
            if (action == null)
            {
                Console.WriteLine("keys: up, down, left, right, select, menu, d, quit");
                continue;
            }
            window.OnAction(action);
            Print(window);
        }
        // PageDestroy gets 0 here, while MediaPortal passes the id of the window that replaces
        // this one.
        window.PageDestroy(0);
        window.DeInit();
        return 0;
    }

    static Action ToAction(string key)
    {
        switch (key)
        {
            case "up": return new Action(Action.ActionType.ACTION_MOVE_UP);
            case "down": return new Action(Action.ActionType.ACTION_MOVE_DOWN);
            case "left": return new Action(Action.ActionType.ACTION_MOVE_LEFT);
            case "right": return new Action(Action.ActionType.ACTION_MOVE_RIGHT);
            case "select": return new Action(Action.ActionType.ACTION_SELECT_ITEM);
            case "menu": return new Action(Action.ActionType.ACTION_CONTEXT_MENU);
            case "d": return new Action(new Key('d'), Action.ActionType.ACTION_KEY_PRESSED);
            default: return null;
        }
    }

    static void Print(GUIWindow window)
    {
        foreach (GUIListControl list in window.Children.OfType<GUIListControl>())
        {
            Console.WriteLine("[" + list.Description + "]" + (list.Focus ? " (focus)" : ""));
            for (int i = 0; i < list.ListItems.Count; i++)
            {
                GUIListItem item = list.ListItems[i];
                Console.WriteLine((i == list.SelectedListItemIndex ? " > " : "   ") + item.Label
                    + (item.Label2 != "" ? " | " + item.Label2 : "") + (item.IconImage != "" ? " | " + item.IconImage : ""));
            }
        }
        foreach (string property in Properties)
        {
            Console.WriteLine(property + " = " + GUIPropertyManager.GetProperty(property).Replace("\r", "").Replace("\n", " / "));
        }
    }
}
