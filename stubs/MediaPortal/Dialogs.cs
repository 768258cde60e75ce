// Stand-in for MediaPortal's dialogs (MediaPortal.Dialogs), which can't be had here: DoModal
// prints the heading and the entries and reads the choice, yes/no or text from the console.
using System;
using System.Collections.Generic;
using MediaPortal.GUI.Library;

namespace MediaPortal.Dialogs
{
    public class GUIDialogMenu : GUIWindow
    {
        private readonly List<string> _entries = new List<string>();
        private string _heading = "";

        public int SelectedId { get; private set; } = -1;
        public string SelectedLabelText { get; private set; } = "";

        public void Reset()
        {
            _entries.Clear();
            _heading = "";
            SelectedId = -1;
            SelectedLabelText = "";
        }

        public void SetHeading(string strLine)
        {
            _heading = strLine;
        }

        public void Add(string strLabel)
        {
            _entries.Add(strLabel);
        }

        /// <summary>Reads the number of an entry; anything else cancels, leaving SelectedId -1.</summary>
        public void DoModal(int parentId)
        {
            Console.WriteLine("== " + _heading + " ==");
            for (int i = 0; i < _entries.Count; i++)
                Console.WriteLine("  " + (i + 1) + ". " + _entries[i]);
            Console.Write("choice> ");
            int choice;
            if (int.TryParse(Console.ReadLine(), out choice) && choice >= 1 && choice <= _entries.Count)
            {
                SelectedId = choice;
                SelectedLabelText = _entries[choice - 1];
            }
            else
            {
                SelectedId = -1;
                SelectedLabelText = "";
            }
        }
    }

    public class GUIDialogYesNo : GUIWindow
    {
        private readonly string[] _lines = new string[4];
        private string _heading = "";

        public bool IsConfirmed { get; private set; }

        public void SetHeading(string strLine)
        {
            _heading = strLine;
        }

        public void SetLine(int iLine, string strLine)
        {
            _lines[iLine] = strLine;
        }

        /// <summary>
        /// The parentId is ignored in this stub; in MediaPortal it names the window that the dialog
        /// is drawn over and goes back to when it closes.
        /// </summary>
        public void DoModal(int parentId)
        {
            Console.WriteLine("== " + _heading + " ==");
            foreach (string line in _lines)
            {
                if (line != null)
                    Console.WriteLine("  " + line);
            }
            Console.Write("yes/no> ");
            string answer = (Console.ReadLine() ?? "").Trim().ToLowerInvariant();
            IsConfirmed = answer == "y" || answer == "yes";
        }
    }

    public class VirtualKeyboard : GUIWindow
    {
        public string Text { get; set; } = "";
        public bool IsConfirmed { get; private set; }

        public void Reset()
        {
            Text = "";
            IsConfirmed = false;
        }

        /// <summary>Reads one line of text; the end of the input cancels.</summary>
        public void DoModal(int parentId)
        {
            Console.Write("text> ");
            string line = Console.ReadLine();
            IsConfirmed = line != null;
            if (line != null)
                Text = line;
        }
    }
}
