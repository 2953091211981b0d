// Stand-in for the pendant program's framework: the window base of the screens, the window manager
// that drives their life cycle, the pendant window (title line, 320x192 screen, message line and
// shortcut bar), the accessibility handlers and the interfaces of diagnosis and system-info entries.
// A plain stand-in: one UI thread for all pendant windows and one worker thread per pendant.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using PibBoard = global::DRAVEVIO.Robotics.Paint.PIB.PIB;
using IrcController = global::DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller;
using IrcMode = global::DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerMode;
using IrcState = global::DRAVEVIO.Robotics.Paint.Controller.IRC5.ControllerState;
using IrcPaintController = global::DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint.PaintController;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    public delegate void EventHandler<TSender, TValue>(TSender sender, TValue value);
    public delegate void WorkHandler(object obj);
    public delegate void WorkHandler2(object obj1, object obj2);

    /// <summary>The pendant program as the screens see it; the stand-in's TpuPendant implements it.</summary>
    public interface ITpuApplication
    {
    }

    public enum enumIndicatorType
    {
        Information,
        Exclamation,
        Success,
        Error,
        Good,
        IndAccept,
        IndReject
    }

    public enum enumIndicatorText
    {
        Busy,
        WaitingForResponse
    }

    /// <summary>A condition of the robot under which a screen's view is enabled.</summary>
    public interface IAccessibilityHandler
    {
        /// <summary>True while the screen may be used.</summary>
        bool Holds { get; }
    }

    #region TpuControlBase

    /// <summary>Base of every pendant control and window.</summary>
    public class TpuControlBase : UserControl
    {
        private bool _focused;

        public TpuControlBase()
        {
            base.DoubleBuffered = true;
        }

        public new bool DoubleBuffered
        {
            get { return base.DoubleBuffered; }
            set { base.DoubleBuffered = value; }
        }

        public bool Transparent { get; set; }

        public event EventHandler<TpuControlBase, bool> TpuFocusChanged;

        /// <summary>Redraws the control; callable from any thread.</summary>
        public void TpuInvalidate()
        {
            try
            {
                if (IsHandleCreated && InvokeRequired)
                    BeginInvoke(new Handler(Invalidate));
                else
                    Invalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        protected virtual void TpuActivate()
        {
        }

        protected virtual void TpuDeactivate()
        {
        }

        #region Internal hooks of the window manager

        internal void DoActivate()
        {
            TpuActivate();
        }

        internal void DoDeactivate()
        {
            TpuDeactivate();
        }

        /// <summary>True for controls that take the cursor keys (grid, list box, selector).</summary>
        internal virtual bool TpuFocusable
        {
            get { return false; }
        }

        internal bool TpuFocused
        {
            get { return _focused; }
            set
            {
                if (_focused == value)
                    return;
                _focused = value;
                Invalidate();
                TpuFocusChanged?.Invoke(this, value);
            }
        }

        /// <summary>A key pressed while the control has the focus; true when it was used.</summary>
        internal virtual bool TpuKey(Keys key)
        {
            return false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            TpuWindowBase window = FindWindow(this);
            if (TpuFocusable && window != null)
                window.SetFocus(this);
        }

        internal static TpuWindowBase FindWindow(Control c)
        {
            for (Control p = c; p != null; p = p.Parent)
                if (p is TpuWindowBase)
                    return (TpuWindowBase)p;
            return null;
        }

        #endregion
    }

    #endregion

    #region TpuWindowBase

    /// <summary>A window of the pendant: a screen, an internal window or a message box.</summary>
    public class TpuWindowBase : TpuControlBase
    {
        internal TpuPendant _pendant;
        internal TpuShortcutBar.TpuShortcutMenu _menu;
        internal string _title = string.Empty;
        internal string _subTitle = string.Empty;
        internal TpuControlBase _focus;
        private bool _viewEnabled = true;
        private readonly List<IAccessibilityHandler> _accessibility = new List<IAccessibilityHandler>();

        public TpuWindowBase()
        {
            Size = new Size(320, 192);
        }

        #region Life cycle

        protected virtual bool TpuInitialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
        {
            return true;
        }

        protected virtual object TpuInitializeData()
        {
            return null;
        }

        protected virtual void TpuInitializeDataFinished(object data)
        {
        }

        protected virtual void TpuDeinitializeData()
        {
        }

        protected virtual void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
        }

        public virtual void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
        {
        }

        public virtual bool TpuCanCloseWindow()
        {
            return true;
        }

        public virtual bool Valid
        {
            get { return true; }
        }

        internal bool DoInitialize(ITpuApplication app, XmlNode config)
        {
            return TpuInitialize(app, config);
        }

        internal object DoInitializeData()
        {
            return TpuInitializeData();
        }

        internal void DoInitializeDataFinished(object data)
        {
            TpuInitializeDataFinished(data);
        }

        internal void DoDeinitializeData()
        {
            TpuDeinitializeData();
        }

        internal void DoPopupFinished(TpuPopupBase popup)
        {
            TpuPopupFinished(popup);
        }

        #endregion

        #region Services for the screens

        public TpuShortcutBar.TpuShortcutMenu Menu
        {
            get { return _menu; }
        }

        public string ResourceFolder
        {
            get { return global::DRAVEVIO.Robotics.Paint.Resources.ResourceManager.Folder; }
        }

        public string GetString(string id)
        {
            return global::DRAVEVIO.Robotics.Paint.Resources.ResourceManager.Instance.LoadResources(this).GetString(id);
        }

        /// <summary>Enables or disables the view; callable from any thread.</summary>
        public void EnableView(bool enable)
        {
            _viewEnabled = enable;
            if (_pendant != null)
                _pendant.Post(() => { Enabled = ViewEnabled; _pendant.Refresh(this); });
        }

        public void SetWindowTitle(string title)
        {
            _subTitle = title ?? string.Empty;
            if (_pendant != null)
                _pendant.Refresh(this);
        }

        public void AddAccessibilityHandler(IAccessibilityHandler handler)
        {
            lock (_accessibility)
                _accessibility.Add(handler);
        }

        public void TpuShowMessage(string text)
        {
            TpuShowMessage(text, enumIndicatorType.Information);
        }

        public void TpuShowMessage(string text, enumIndicatorType type)
        {
            if (_pendant != null)
                _pendant.ShowMessage(text, type.ToString());
        }

        public void TpuShowWaitingMessage(enumIndicatorText text)
        {
            if (_pendant != null)
                _pendant.ShowMessage(text == enumIndicatorText.Busy ? "Busy..." : "Waiting for response...", "Busy");
        }

        public void TpuHideMessage()
        {
            if (_pendant != null)
                _pendant.ShowMessage(string.Empty, string.Empty);
        }

        /// <summary>Shows the popup over the screen; TpuPopupFinished follows when it closes.</summary>
        public void TpuShowPopup(TpuPopupBase popup)
        {
            if (_pendant != null)
                _pendant.ShowPopup(this, popup);
        }

        /// <summary>Opens the window over this one; this one shows again when it finishes.</summary>
        public void TpuShowWindowAsInternal(TpuWindowBase window)
        {
            if (_pendant != null)
                _pendant.Post(() =>
                {
                    if (!_pendant.Push(window, null))
                        Log.Msg(Log.Severity.Error, window.GetType().Name + " was not opened");
                });
        }

        public void TpuFinishWindow()
        {
            if (_pendant != null)
                _pendant.Post(() => _pendant.Pop(this));
        }

        /// <summary>Gives the cursor keys to the first control that takes them.</summary>
        public void TpuFocusFirst()
        {
            // Posted, so that it follows an EnableView the screen has just asked for.
            _pendant.Post(() => SetFocus(Focusables().FirstOrDefault()));
        }

        public void QueueJob(WorkHandler job, object data)
        {
            _pendant.Jobs.Enqueue(() => job(data));
        }

        public void QueueJob2(WorkHandler2 job, object data1, object data2)
        {
            _pendant.Jobs.Enqueue(() => job(data1, data2));
        }

        #endregion

        #region Helpers

        internal bool ViewEnabled
        {
            get
            {
                lock (_accessibility)
                    return _viewEnabled && _accessibility.All(a => a.Holds);
            }
        }

        internal IEnumerable<TpuControlBase> Focusables()
        {
            return Descendants(this).OfType<TpuControlBase>().Where(c => c.TpuFocusable && c.Visible && c.Enabled);
        }

        private static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control c in parent.Controls.Cast<Control>().OrderBy(c => c.TabIndex))
            {
                yield return c;
                foreach (Control d in Descendants(c))
                    yield return d;
            }
        }

        internal void SetFocus(TpuControlBase control)
        {
            if (_focus == control)
                return;
            if (_focus != null)
                _focus.TpuFocused = false;
            _focus = control;
            if (_focus != null)
                _focus.TpuFocused = true;
        }

        /// <summary>A key of the pendant: Tab moves the focus, the others go to the focused control.</summary>
        internal bool HandleKey(Keys key)
        {
            if (!Enabled)
                return false;
            List<TpuControlBase> list = Focusables().ToList();
            if (_focus == null || !list.Contains(_focus))
                SetFocus(list.FirstOrDefault());
            if (key == Keys.Tab && list.Count > 0)
            {
                SetFocus(list[(list.IndexOf(_focus) + 1) % list.Count]);
                return true;
            }
            return _focus != null && _focus.TpuKey(key);
        }

        #endregion
    }

    #endregion

    #region TpuPendant

    /// <summary>
    /// The window manager and its pendant window. It opens screens, stacks internal windows, runs
    /// their jobs on one worker thread and shows their popups. Tests drive it through Open, Press,
    /// Key, Close and WaitIdle; every call is safe from any thread.
    /// </summary>
    public class TpuPendant : ITpuApplication
    {
        private static Control _ui;
        private readonly List<TpuWindowBase> _stack = new List<TpuWindowBase>();
        private readonly ManualResetEvent _empty = new ManualResetEvent(true);
        private PendantForm _form;
        private volatile string _message = string.Empty;
        internal readonly Worker Jobs = new Worker();

        public TpuPendant()
        {
            lock (typeof(TpuPendant))
            {
                if (_ui == null)
                {
                    ManualResetEvent ready = new ManualResetEvent(false);
                    Thread thread = new Thread(() =>
                    {
                        _ui = new Control();
                        _ui.CreateControl();
                        ready.Set();
                        Application.Run();
                    });
                    thread.IsBackground = true;
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Name = "Pendant UI";
                    thread.Start();
                    ready.WaitOne();
                }
            }
            Ui(() => _form = new PendantForm(this));
        }

        #region Driving API

        /// <summary>The top window, or null when none is open.</summary>
        public TpuWindowBase CurrentWindow
        {
            get { lock (_stack) return _stack.LastOrDefault(); }
        }

        /// <summary>The text of the message line.</summary>
        public string Message
        {
            get { return _message; }
        }

        /// <summary>The text of the title line.</summary>
        public string Title
        {
            get { return Ui(() => _form.TitleText); }
        }

        /// <summary>
        /// Opens the screen with its configuration (null: its entry in Resources/Screens.xml).
        /// False when TpuInitialize returned false or the screen is not Valid.
        /// </summary>
        public bool Open(TpuWindowBase screen, XmlNode config)
        {
            return Ui(() => Push(screen, config));
        }

        /// <summary>Presses and releases a shortcut: OnCommnadDown, OnCommnadUp, then OnTpuCommand.</summary>
        public void Press(string id)
        {
            Ui(() => _form.Command(id, 7));
        }

        /// <summary>A key of the pendant's keyboard, given to the focused control of the top window.</summary>
        public bool Key(Keys key)
        {
            return Ui(() => CurrentWindow != null && CurrentWindow.HandleKey(key));
        }

        /// <summary>The Close button: asks TpuCanCloseWindow and closes the top window when it agrees.</summary>
        public bool Close()
        {
            return Ui(() =>
            {
                TpuWindowBase top = CurrentWindow;
                if (top == null)
                    return true;
                bool ok = false;
                Log.Run(() => ok = top.TpuCanCloseWindow());
                if (ok)
                    Pop(top);
                return ok;
            });
        }

        /// <summary>Waits until the worker jobs and the calls queued to the UI thread are done.</summary>
        public void WaitIdle()
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            for (int stable = 0; stable < 3 && DateTime.Now < end;)
            {
                long before = Jobs.Done;
                Jobs.WaitEmpty();
                Ui(() => true);
                Thread.Sleep(15);
                stable = Jobs.Pending == 0 && Jobs.Done == before ? stable + 1 : 0;
            }
        }

        /// <summary>Waits until every window of the pendant is closed.</summary>
        public void WaitClosed()
        {
            _empty.WaitOne();
        }

        #endregion

        #region Window stack

        internal bool Push(TpuWindowBase window, XmlNode config)
        {
            try
            {
                if (config == null)
                    config = ScreenConfig(window.GetType().Name);
                if (!window.DoInitialize(this, config) || !window.Valid)
                    return false;

                window._pendant = this;
                if (window._menu == null)
                    window._menu = TpuShortcutBar.TpuShortcutMenu.FromXml(config);
                window._menu.Changed = () => Post(() => Refresh(window));
                if (config != null && config.Attributes["Title"] != null)
                    window._title = config.Attributes["Title"].Value;
                lock (_stack)
                    _stack.Add(window);
                _empty.Reset();
                _form.ShowWindow(window);
                window.Enabled = window.ViewEnabled;
                window.DoActivate();
                if (window._focus == null)
                    window.SetFocus(window.Focusables().FirstOrDefault());
                Refresh(window);
                Jobs.Enqueue(() =>
                {
                    object data = window.DoInitializeData();
                    Post(() => window.DoInitializeDataFinished(data));
                });
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        internal void Pop(TpuWindowBase window)
        {
            lock (_stack)
                if (!_stack.Contains(window))
                    return;
            Log.Run(window.DoDeactivate);
            lock (_stack)
                _stack.Remove(window);
            Jobs.Enqueue(window.DoDeinitializeData);
            _form.HideWindow(window, CurrentWindow);
            if (CurrentWindow != null)
                Refresh(CurrentWindow);
            else
                Jobs.Enqueue(() => _empty.Set());
        }

        /// <summary>The configuration node of a screen class in Resources/Screens.xml, or null.</summary>
        public static XmlNode ScreenConfig(string className)
        {
            string file = global::DRAVEVIO.Robotics.Paint.Resources.ResourceManager.Folder + "Screens.xml";
            if (!System.IO.File.Exists(file))
                return null;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.SelectSingleNode("/Screens/Screen[@Class='" + className + "']");
        }

        #endregion

        #region Services of the windows

        internal void Refresh(TpuWindowBase window)
        {
            Post(() =>
            {
                if (window == CurrentWindow)
                    _form.RefreshWindow(window);
            });
        }

        internal void ShowMessage(string text, string indicator)
        {
            _message = text ?? string.Empty;
            Post(() => _form.SetMessage(_message, indicator));
        }

        internal void ShowPopup(TpuWindowBase window, TpuPopupBase popup)
        {
            Post(() =>
            {
                Log.Run(() => popup.Run(_form));
                window.DoPopupFinished(popup);
            });
        }

        /// <summary>Runs the action later on the UI thread.</summary>
        internal void Post(Action action)
        {
            _ui.BeginInvoke(new Action(() => Log.Run(action)));
        }

        private static void Ui(Action action)
        {
            Ui(() => { action(); return true; });
        }

        private static T Ui<T>(Func<T> func)
        {
            if (!_ui.InvokeRequired)
                return func();
            return (T)_ui.Invoke(func);
        }

        #endregion

        #region Worker

        /// <summary>Runs jobs one after another on its own thread.</summary>
        internal class Worker
        {
            private readonly Queue<Action> _jobs = new Queue<Action>();
            private int _running;
            internal long Done;

            internal Worker()
            {
                Thread thread = new Thread(Run);
                thread.IsBackground = true;
                thread.Name = "Pendant worker";
                thread.Start();
            }

            internal int Pending
            {
                get { lock (_jobs) return _jobs.Count + _running; }
            }

            internal void Enqueue(Action job)
            {
                lock (_jobs)
                {
                    _jobs.Enqueue(job);
                    Monitor.PulseAll(_jobs);
                }
            }

            internal void WaitEmpty()
            {
                lock (_jobs)
                    while (_jobs.Count + _running > 0)
                        Monitor.Wait(_jobs, 100);
            }

            private void Run()
            {
                while (true)
                {
                    Action job;
                    lock (_jobs)
                    {
                        while (_jobs.Count == 0)
                            Monitor.Wait(_jobs);
                        job = _jobs.Dequeue();
                        _running = 1;
                    }
                    Log.Run(job);
                    lock (_jobs)
                    {
                        _running = 0;
                        Done++;
                        Monitor.PulseAll(_jobs);
                    }
                }
            }
        }

        #endregion

        #region PendantForm

        /// <summary>The pendant window: title line, screen, message line and shortcut bar.</summary>
        private class PendantForm : Form
        {
            private readonly TpuPendant _owner;
            private readonly Label _title = new Label();
            private readonly Label _close = new Label();
            private readonly Panel _screen = new Panel();
            private readonly Label _message = new Label();
            private readonly Panel _bar = new Panel();
            private List<TpuShortcutBar.TpuShortcut> _barItems;

            internal PendantForm(TpuPendant owner)
            {
                _owner = owner;
                Text = "Teach pendant";
                FormBorderStyle = FormBorderStyle.FixedSingle;
                MaximizeBox = false;
                ClientSize = new Size(320, 20 + 192 + 20 + 32);
                BackColor = Color.WhiteSmoke;
                KeyPreview = true;

                _title.SetBounds(0, 0, 260, 20);
                _title.BackColor = Color.SteelBlue;
                _title.ForeColor = Color.White;
                _title.TextAlign = ContentAlignment.MiddleLeft;
                _close.SetBounds(260, 0, 60, 20);
                _close.Text = "Close";
                _close.BackColor = Color.Gainsboro;
                _close.BorderStyle = BorderStyle.FixedSingle;
                _close.TextAlign = ContentAlignment.MiddleCenter;
                _close.Click += (s, e) => _owner.Close();
                _screen.SetBounds(0, 20, 320, 192);
                _message.SetBounds(0, 212, 320, 20);
                _message.BackColor = Color.LightYellow;
                _message.TextAlign = ContentAlignment.MiddleLeft;
                _bar.SetBounds(0, 232, 320, 32);
                Controls.AddRange(new Control[] { _title, _close, _screen, _message, _bar });
                FormClosing += (s, e) =>
                {
                    // The frame's close box acts as the Close button until no window is left.
                    if (e.CloseReason == CloseReason.UserClosing && _owner.CurrentWindow != null)
                    {
                        e.Cancel = true;
                        _owner.Close();
                    }
                };
            }

            internal string TitleText
            {
                get { return _title.Text; }
            }

            /// <summary>Shows the window on top; a covered window stays visible under it, as its stack implies.</summary>
            internal void ShowWindow(TpuWindowBase window)
            {
                window.Location = new System.Drawing.Point(0, 0);
                _screen.Controls.Add(window);
                window.BringToFront();
                if (!Visible)
                    Show();
                window.CreateControl();
            }

            internal void HideWindow(TpuWindowBase window, TpuWindowBase top)
            {
                _screen.Controls.Remove(window);
                if (top == null)
                {
                    SetMessage(string.Empty, string.Empty);
                    Hide();
                }
            }

            internal void SetMessage(string text, string indicator)
            {
                _message.Text = indicator.Length > 0 && text.Length > 0 ? "[" + indicator + "] " + text : text;
                _message.ForeColor = indicator == "Error" || indicator == "IndReject" || indicator == "Exclamation" ? Color.Red : Color.Black;
            }

            /// <summary>Shows the title and rebuilds the shortcut bar of the top window.</summary>
            internal void RefreshWindow(TpuWindowBase window)
            {
                _title.Text = window._subTitle.Length > 0 ? window._title + " - " + window._subTitle : window._title;
                List<TpuShortcutBar.TpuShortcut> items = window._menu.Items;
                if (_barItems != items || _bar.Controls.Count != items.Count)
                {
                    // A new set of items: one button each. Otherwise the buttons are only updated,
                    // so a held button keeps getting its release.
                    _barItems = items;
                    bool focused = _bar.ContainsFocus;
                    foreach (Control c in _bar.Controls.Cast<Control>().ToList())
                        c.Dispose();
                    _bar.Controls.Clear();
                    int width = items.Count > 0 ? 320 / Math.Max(items.Count, 4) : 0;
                    for (int i = 0; i < items.Count; i++)
                    {
                        TpuShortcutBar.TpuShortcut item = items[i];
                        Button b = new Button();
                        b.SetBounds(i * width, 0, width, 32);
                        b.TabStop = false;
                        if (item.Items.Count > 0)
                            b.Click += (s, e) => ShowSubMenu(b, item);
                        else
                        {
                            b.MouseDown += (s, e) => Command(item.ID, 1);
                            b.MouseUp += (s, e) => Command(item.ID, 2);
                            b.Click += (s, e) => Command(item.ID, 4);
                        }
                        _bar.Controls.Add(b);
                    }
                    // A disposed button that held the focus gives the keys back to the pendant window.
                    if (focused)
                        Focus();
                }
                for (int i = 0; i < items.Count; i++)
                {
                    Control b = _bar.Controls[i];
                    b.Text = items[i].Text + (items[i].Items.Count > 0 ? " ^" : string.Empty);
                    b.Enabled = items[i].Enabled && window.ViewEnabled;
                    b.BackColor = items[i].Selected ? Color.LightSkyBlue : SystemColors.Control;
                }
            }

            private void ShowSubMenu(Button button, TpuShortcutBar.TpuShortcut parent)
            {
                ContextMenuStrip menu = new ContextMenuStrip();
                foreach (TpuShortcutBar.TpuShortcut item in parent.Items)
                {
                    ToolStripMenuItem mi = new ToolStripMenuItem(item.Text);
                    mi.Enabled = item.Enabled;
                    mi.Checked = item.Selected;
                    string id = item.ID;
                    mi.Click += (s, e) => Command(id, 7);
                    menu.Items.Add(mi);
                }
                menu.Show(button, new System.Drawing.Point(0, 0), ToolStripDropDownDirection.AboveRight);
            }

            /// <summary>A shortcut of the top window: 1 down, 2 up, 4 command (flags).</summary>
            internal void Command(string id, int what)
            {
                TpuWindowBase window = _owner.CurrentWindow;
                TpuShortcutBar.TpuShortcut item = window != null ? window._menu.GetItem(id) : null;
                // A release always arrives; a press only on an enabled item of an enabled view.
                if (item == null || (what != 2 && (!item.Enabled || !window.ViewEnabled)))
                    return;
                try
                {
                    if ((what & 1) != 0)
                        window._menu.RaiseDown(item);
                    if ((what & 2) != 0)
                        window._menu.RaiseUp(item);
                    if ((what & 4) != 0)
                        window.OnTpuCommand(item);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }

            protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
            {
                TpuWindowBase window = _owner.CurrentWindow;
                if (window != null && window.HandleKey(keyData))
                    return true;
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        #endregion
    }

    #endregion
}

namespace DRAVEVIO.Robotics.Paint.TPU.Screens
{
    public interface ITpuTpuWndDiagnosisEntry
    {
        bool Check();
        string CheckText { get; }
        string ErrorDetails { get; }
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.SystemInfo
{
    public interface ISystemInfoNode
    {
        bool Init(ITpuApplication iTpuApplication);
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase
{
    /// <summary>A condition on the controller.</summary>
    public abstract class AccessibilityControllerCondition : IAccessibilityHandler
    {
        private readonly Func<IrcController, bool> _holds;
        private readonly IrcController _controller;

        internal AccessibilityControllerCondition(IrcController controller, Func<IrcController, bool> holds)
        {
            _controller = controller;
            _holds = holds;
        }

        public bool Holds
        {
            get { return _holds(_controller); }
        }
    }

    /// <summary>Holds while the controller is not in the given mode.</summary>
    public class AccessibilityControllerMode : AccessibilityControllerCondition
    {
        public AccessibilityControllerMode(IrcController controller, IrcMode mode)
            : base(controller, c => c.Mode != mode)
        {
        }
    }

    /// <summary>Holds while the controller is in the given state.</summary>
    public class AccessibilityRestrictorControllerState : AccessibilityControllerCondition
    {
        public AccessibilityRestrictorControllerState(IrcController controller, IrcState state)
            : base(controller, c => c.State == state)
        {
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base
{
    /// <summary>Base of the paint screens: the board, the controller and the paint controller.</summary>
    public class TpuWindowBasePaint : TpuWindowBase
    {
        public static PibBoard PIB
        {
            get { return PibBoard.Instance; }
        }

        public IrcController Controller
        {
            get { return IrcController.Instance; }
        }

        public IrcPaintController PaintController
        {
            get { return IrcPaintController.Instance; }
        }
    }
}
