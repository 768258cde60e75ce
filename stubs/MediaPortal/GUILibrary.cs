// Stand-in for MediaPortal's GUI library (MediaPortal.GUI.Library), which can't be had here: the
// members that the mail window plug-in calls. A window's controls come from its skin file; moving
// up or down changes the selection of the focused list, and select clicks the focused control.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace MediaPortal.GUI.Library
{
    public interface ISetupForm
    {
        string PluginName();
        string Description();
        string Author();
        void ShowPlugin();
        bool CanEnable();
        int GetWindowId();
        bool DefaultEnabled();
        bool HasSetup();
        bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginIconsAttribute : Attribute
    {
        public PluginIconsAttribute(string activatedIcon, string deactivatedIcon)
        {
            ActivatedResourceName = activatedIcon;
            DeactivatedResourceName = deactivatedIcon;
        }

        public string ActivatedResourceName { get; private set; }
        public string DeactivatedResourceName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SkinControlAttribute : Attribute
    {
        public SkinControlAttribute(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }

    public class Action
    {
        /// <summary>
        /// Only the actions this host can send are defined here, while MediaPortal's ActionType has
        /// many more.
        /// </summary>
        public enum ActionType
        {
            ACTION_INVALID,
            ACTION_MOVE_LEFT,
            ACTION_MOVE_RIGHT,
            ACTION_MOVE_UP,
            ACTION_MOVE_DOWN,
            ACTION_SELECT_ITEM,
            ACTION_CONTEXT_MENU,
            ACTION_KEY_PRESSED,
        }

        public ActionType wID;
        public Key m_key;

        public Action(ActionType type)
        {
            wID = type;
        }

        public Action(Key key, ActionType type)
        {
            m_key = key;
            wID = type;
        }
    }

    public class Key
    {
        public Key(int keyChar)
        {
            KeyChar = keyChar;
        }

        public int KeyChar { get; private set; }
    }

    public class GUIControl
    {
        public int GetID { get; set; }
        public string Description { get; set; }
        public bool Focus { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>The controls that moving left or right from this one reaches, from the skin; 0 for none.</summary>
        public int OnLeft { get; set; }
        public int OnRight { get; set; }
    }

    public class GUIFadeLabel : GUIControl
    {
    }

    public class GUIListItem
    {
        public delegate void ItemSelectedHandler(GUIListItem item, GUIControl parent);

        public event ItemSelectedHandler OnItemSelected;

        public GUIListItem(string label)
        {
            Label = label;
        }

        public string Label { get; set; }
        public string Label2 { get; set; } = "";
        public string IconImage { get; set; } = "";
        public bool IsPlayed { get; set; }
        public int ItemId { get; set; }
        public object TVTag { get; set; }

        public void ItemSelected(GUIControl parent)
        {
            if (OnItemSelected != null)
                OnItemSelected(this, parent);
        }
    }

    public class GUIListControl : GUIControl
    {
        private readonly List<GUIListItem> _items = new List<GUIListItem>();

        public List<GUIListItem> ListItems { get { return _items; } }
        public int SelectedListItemIndex { get; private set; }

        public GUIListItem SelectedListItem
        {
            get { return SelectedListItemIndex < _items.Count ? _items[SelectedListItemIndex] : null; }
        }

        public void Add(GUIListItem item)
        {
            _items.Add(item);
        }

        public void Insert(int index, GUIListItem item)
        {
            _items.Insert(index, item);
        }

        public void Clear()
        {
            _items.Clear();
            SelectedListItemIndex = 0;
        }

        public void RemoveItem(int index)
        {
            _items.RemoveAt(index);
            if (SelectedListItemIndex >= _items.Count && SelectedListItemIndex > 0)
                SelectedListItemIndex = _items.Count - 1;
        }

        /// <summary>Moves the selection by one and raises the newly selected item's OnItemSelected.</summary>
        public void MoveSelection(int step)
        {
            int index = SelectedListItemIndex + step;
            if (index < 0 || index >= _items.Count)
                return;
            SelectedListItemIndex = index;
            _items[index].ItemSelected(this);
        }
    }

    public class GUIWindow
    {
        public enum Window
        {
            WINDOW_DIALOG_YES_NO = 2000,
            WINDOW_DIALOG_MENU = 2012,
            WINDOW_VIRTUAL_KEYBOARD = 1002,
        }

        private readonly Dictionary<int, GUIControl> _controls = new Dictionary<int, GUIControl>();
        private readonly List<GUIControl> _children = new List<GUIControl>();

        /// <summary>The controls in the order of the skin file.</summary>
        public IList<GUIControl> Children { get { return _children; } }

        public virtual int GetID { get; set; }

        public virtual bool Init()
        {
            return true;
        }

        public virtual void DeInit()
        {
        }

        public GUIControl GetControl(int id)
        {
            GUIControl control;
            return _controls.TryGetValue(id, out control) ? control : null;
        }

        /// <summary>
        /// Reads the skin file, makes its list, label and fade label controls, focuses the default
        /// control and binds each [SkinControl(id)] field to the control of that id.
        /// </summary>
        public bool Load(string skinFileName)
        {
            string path = skinFileName.Replace('\\', '/');
            if (!File.Exists(path))
            {
                Log.Error("GUIWindow:Load: skin file {0} not found", path);
                return false;
            }
            var skin = new XmlDocument();
            skin.Load(path);
            _controls.Clear();
            _children.Clear();
            foreach (XmlNode node in skin.SelectNodes("/window/controls/control"))
            {
                // Every control whose type is not listcontrol becomes a GUIFadeLabel, so buttons,
                // images and labels all load as plain controls with no behaviour of their own,
                // whereas MediaPortal makes a control of the skin's own type for each.
                GUIControl control = node.SelectSingleNode("type").InnerText == "listcontrol" ? new GUIListControl() : (GUIControl)new GUIFadeLabel();
                control.GetID = int.Parse(node.SelectSingleNode("id").InnerText);
                control.Description = node.SelectSingleNode("description")?.InnerText ?? "";
                control.OnLeft = int.Parse(node.SelectSingleNode("onleft")?.InnerText ?? "0");
                // Only onleft and onright are read here, while MediaPortal's skins also give onup
                // and ondown, which this stub ignores.
                control.OnRight = int.Parse(node.SelectSingleNode("onright")?.InnerText ?? "0");
                _controls[control.GetID] = control;
                _children.Add(control);
            }
            GUIControl focused = GetControl(int.Parse(skin.SelectSingleNode("/window/defaultcontrol")?.InnerText ?? "0"));
            if (focused != null)
                focused.Focus = true;
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    foreach (SkinControlAttribute attribute in field.GetCustomAttributes(typeof(SkinControlAttribute), false))
                    {
                        field.SetValue(this, GetControl(attribute.ID));
                    }
                }
            }
            return true;
        }

        /// <summary>What MediaPortal does when the window is shown.</summary>
        public void PageLoad()
        {
            OnPageLoad();
        }

        /// <summary>What MediaPortal does when another window replaces this one.</summary>
        public void PageDestroy(int newWindowId)
        {
            OnPageDestroy(newWindowId);
        }

        protected virtual void OnPageLoad()
        {
        }

        protected virtual void OnPageDestroy(int new_windowId)
        {
        }

        protected virtual void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
        {
        }

        public virtual void OnAction(Action action)
        {
            GUIControl focused = null;
            foreach (GUIControl control in _controls.Values)
            {
                if (control.Focus)
                    focused = control;
            }
            if (focused == null)
                return;
            switch (action.wID)
            {
                // Up and down only move the selection of a focused list and do nothing when any
                // other control has the focus, unlike MediaPortal, where they can also move the
                // focus along the skin's onup and ondown.
                case Action.ActionType.ACTION_MOVE_UP:
                case Action.ActionType.ACTION_MOVE_DOWN:
                    if (focused is GUIListControl)
                        ((GUIListControl)focused).MoveSelection(action.wID == Action.ActionType.ACTION_MOVE_UP ? -1 : 1);
                    break;
                case Action.ActionType.ACTION_MOVE_LEFT:
                case Action.ActionType.ACTION_MOVE_RIGHT:
                    GUIControl next = GetControl(action.wID == Action.ActionType.ACTION_MOVE_LEFT ? focused.OnLeft : focused.OnRight);
                    if (next != null)
                    {
                        focused.Focus = false;
                        next.Focus = true;
                    }
                    break;
                case Action.ActionType.ACTION_SELECT_ITEM:
                    // The focused control is passed straight to OnClicked here, while in
                    // MediaPortal the control sends a click message that the window's message
                    // handling turns into OnClicked.
                    OnClicked(focused.GetID, focused, action.wID);
                    break;
            }
        }
    }

    public static class GUIWindowManager
    {
        private static readonly Dictionary<int, GUIWindow> _windows = new Dictionary<int, GUIWindow>();

        /// <summary>The window of this id; the dialogs are made the first time they are asked for.</summary>
        public static GUIWindow GetWindow(int windowId)
        {
            lock (_windows)
            {
                GUIWindow window;
                if (!_windows.TryGetValue(windowId, out window))
                {
                    switch ((GUIWindow.Window)windowId)
                    {
                        case GUIWindow.Window.WINDOW_DIALOG_MENU:
                            window = new MediaPortal.Dialogs.GUIDialogMenu();
                            break;
                        case GUIWindow.Window.WINDOW_DIALOG_YES_NO:
                            window = new MediaPortal.Dialogs.GUIDialogYesNo();
                            break;
                        case GUIWindow.Window.WINDOW_VIRTUAL_KEYBOARD:
                            window = new MediaPortal.Dialogs.VirtualKeyboard();
                            break;
                        // Any other id gives null in this stub, unlike MediaPortal, whose window
                        // manager also holds the windows it has loaded from plug-ins.
                        default:
                            return null;
                    }
                    _windows[windowId] = window;
                }
                return window;
            }
        }
    }

    public static class GUIGraphicsContext
    {
        /// <summary>The folder of the skin's window files.</summary>
        public static string Skin { get; set; } = "skin";
    }

    public static class GUIPropertyManager
    {
        private static readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public static void SetProperty(string tag, string tagvalue)
        {
            lock (_properties)
                _properties[tag] = tagvalue;
        }

        public static string GetProperty(string tag)
        {
            lock (_properties)
            {
                string value;
                return _properties.TryGetValue(tag, out value) ? value : "";
            }
        }
    }

    /// <summary>MediaPortal's log, written to the standard error stream.</summary>
    public static class Log
    {
        public static void Info(string format, params object[] arg)
        {
            Write("Info", format, arg);
        }

        public static void Warn(string format, params object[] arg)
        {
            Write("Warn", format, arg);
        }

        public static void Error(string format, params object[] arg)
        {
            Write("Error", format, arg);
        }

        private static void Write(string level, string format, object[] arg)
        {
            Console.Error.WriteLine("[" + level + "] " + (arg.Length > 0 ? string.Format(format, arg) : format));
        }
    }
}
