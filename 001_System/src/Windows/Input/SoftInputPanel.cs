/*
 * Wraps the Windows CE soft input panel as one shared object that can show or hide it, report its
 * rectangles and switch its input method. The only instance comes from Default. Its first use
 * registers a SoftInputPanelFilter with MobileApplication, reads whether the panel is already on,
 * and enumerates the installed input methods into the static AvailableInputMethods list. After
 * that the filter watches the message loop: a SIP info change makes CheckState reread the SIPF_ON
 * flag and raise the visibility event, and an input method change raises the method event. Show
 * and Hide keep IsVisible in step with their own calls and can also hide the separate SIP button
 * window while the panel is up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Windows.Input
{
    /// <summary>
    /// Holds one panel for its whole life; the panel's constructor is the only place in this code
    /// that creates and registers it.
    /// </summary>
    public class SoftInputPanelFilter : SELVEREN.CFX.System.Windows.Forms.IMessageFilter
    {
        private const int WM_IM_INFO = 0x010C;
        private const int WM_SETTINGCHANGE = 0x001A;
        private const int SPI_SETSIPINFO = 224;      // 0xE0
        private const int SPI_SETCURRENTIM = 226;    // 0xE2
        private readonly SoftInputPanel _softInputPanel;

        public SoftInputPanelFilter(SoftInputPanel softInputPanel)
        {
            if (softInputPanel == null)
            {
                throw new ArgumentNullException("softInputPanel");
            }

            _softInputPanel = softInputPanel;
        }

        public bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
        {
            // Both message kinds are checked the same way: the system parameter action travels in
            // WParam, so any other action or message does nothing here.
            if (m.Msg == WM_IM_INFO || m.Msg == WM_SETTINGCHANGE)
            {
                var uiAction = ((IntPtr)m.WParam).ToInt32();
                if (uiAction == SPI_SETSIPINFO)
                {
                    _softInputPanel.CheckState();
                }
                if (uiAction == SPI_SETCURRENTIM)
                {
                    _softInputPanel.RaiseSoftInputMethodChanged();
                }
            }
            // Returning false leaves every message to be dispatched as usual, so watching for SIP
            // changes does not swallow input.
            return false;
        }
    }

    public class SoftInputPanel : ISoftInputPanel
    {
        /// <summary>
        /// Created lazily by Default and kept from then on, so the filter, the visibility state and
        /// the input method list are each set up once.
        /// </summary>
        private static SoftInputPanel _internalDefault;

        private SoftInputPanel()
        {
            // The filter holds this instance, so SIP messages processed from now on update this
            // object's IsVisible.
            System.Windows.Forms.MobileApplication.AddMessageFilter(new SoftInputPanelFilter(this));
            // SipGetInfo needs cbSize set to the structure's size; dwImDataSize is zero because no
            // input-method data buffer is passed. The same setup is repeated before every
            // SipGetInfo call below.
            var info = new SELVEREN.CFX.SIPINFO()
                       {
                           cbSize = (uint) Marshal.SizeOf(typeof (SELVEREN.CFX.SIPINFO)),
                           dwImDataSize = 0
                       };
            SELVEREN.CFX.NativeMethods.SipGetInfo(ref info);
            // IsVisible starts false and is set here only when SIPF_ON is already on, so a panel
            // showing at startup is not shown again by Show.
            if (HasFlag(info.fdwFlags, SELVEREN.CFX.SIPFFLAGS.SIPF_ON))
            {
                IsVisible = true;
            }

            // The list is static, but it is filled through HandleInputMethod only during this
            // private constructor, which only Default calls.
            AvailableInputMethods = new List<SoftInputMethod>();
            SELVEREN.CFX.NativeMethods.SipEnumIM(HandleInputMethod);
        }

        #region ISoftInputPanel Members

        private EventHandler _softInputMethodChanged;

        public event EventHandler SoftInputMethodChanged
        {
            add { _softInputMethodChanged += value; }
            remove { _softInputMethodChanged -= value; }
        }

        private EventHandler _softInputPanelVisibilityChanged;

        public event EventHandler SoftInputPanelVisibilityChanged
        {
            add { _softInputPanelVisibilityChanged += value; }
            remove { _softInputPanelVisibilityChanged -= value; }
        }

        public static IList<SoftInputMethod> AvailableInputMethods { get; private set;}

        public static ISoftInputPanel Default
        {
            get
            {
                return _internalDefault ?? (_internalDefault = new SoftInputPanel());
            }
        }

        public System.Drawing.Rectangle Bounds
        {
            get
            {
                var info = new SELVEREN.CFX.SIPINFO()
                           {
                               cbSize = (uint) Marshal.SizeOf(typeof (SELVEREN.CFX.SIPINFO)),
                               dwImDataSize = 0
                           };

                SELVEREN.CFX.NativeMethods.SipGetInfo(ref info);
                return info.rcSipRect.ToRectangle();
            }
        }

        public SoftInputMethod CurrentInputMethod
        {
            get
            {
                Guid id;
                SELVEREN.CFX.NativeMethods.SipGetCurrentIM(out id);
                // Looks the current CLSID up in the list gathered at construction, so an input
                // method that is not in that list gives null.
                SoftInputMethod method = 
                    AvailableInputMethods.FirstOrDefault(m => m.Id == id);
                return method;
            }
            set 
            {
                // A null value is ignored. The list is not consulted, so the Id of any
                // SoftInputMethod is passed straight to SipSetCurrentIM.
                if (value == null)
                {
                    return;
                }
                
                var id = value.Id;
                SELVEREN.CFX.NativeMethods.SipSetCurrentIM(ref id);
            }
        }

        /// <summary>
        /// Changes only in the constructor, Show, Hide and CheckState. Show and Hide act only when
        /// it says the opposite state, so a stale value makes them do nothing.
        /// </summary>
        public bool IsVisible { get; private set; }

        public System.Drawing.Rectangle VisibleWindow
        {
            get
            {
                var info = new SELVEREN.CFX.SIPINFO()
                           {
                               cbSize = (uint) Marshal.SizeOf(typeof (SELVEREN.CFX.SIPINFO)),
                               dwImDataSize = 0
                           };

                SELVEREN.CFX.NativeMethods.SipGetInfo(ref info);
                return info.rcVisibleDesktop.ToRectangle();
            }
        }

        
        public void Hide()
        {
            if (IsVisible)
            {
                var info = new SELVEREN.CFX.SIPINFO()
                           {
                               cbSize = (uint) Marshal.SizeOf(typeof (SELVEREN.CFX.SIPINFO)),
                               dwImDataSize = 0
                           };
                SELVEREN.CFX.NativeMethods.SipGetInfo(ref info);

                // show sip button before hiding
                if (ForceHideSipButton)
                {
                    // This undoes the hiding done by Show, so the button is back once the panel is
                    // off.
                    SetSipButtonVisibility(true);
                }

                // hide the sip
                if (!SELVEREN.CFX.NativeMethods.SipShowIM((uint) SELVEREN.CFX.SipShowIMFlags.SIPF_OFF))
                {
                    // A failure is only logged with the last Win32 error; no exception reaches the
                    // caller.
                    TraceLogger.WriteLine(string.Format("Unable to disable SIP: {0}", new Win32Exception(Marshal.GetLastWin32Error())));
                }
                IsVisible = false;
            }
        }

        public void Show()
        {

            if (!IsVisible)
            {
                var info = new SELVEREN.CFX.SIPINFO()
                           {
                               cbSize = (uint) Marshal.SizeOf(typeof (SELVEREN.CFX.SIPINFO)),
                               dwImDataSize = 0
                           };
                SELVEREN.CFX.NativeMethods.SipGetInfo(ref info);

                // show the sip
                if (!SELVEREN.CFX.NativeMethods.SipShowIM((uint) SELVEREN.CFX.SipShowIMFlags.SIPF_ON))
                {
                    TraceLogger.WriteLine(string.Format("Unable to enable SIP: {0}", new Win32Exception(Marshal.GetLastWin32Error())));
                }
                else if (ForceHideSipButton)
                {
                    // The button is hidden only after SipShowIM succeeds, so a failed show leaves
                    // it visible.
                    SetSipButtonVisibility(false);
                }

                IsVisible = true;
            }
        }

        #endregion


        /// <summary>
        /// Read at each Show and Hide, so changing it while the panel is up affects only the next
        /// call.
        /// </summary>
        public bool ForceHideSipButton { get; set; }

        /// <summary>
        /// Finds the top-level window whose class and title are both MS_SIPBUTTON, then sets it and
        /// its first child to the same state; if either window is missing, nothing changes.
        /// </summary>
        private void SetSipButtonVisibility(bool visible)
        {
            var sipButton = SELVEREN.CFX.NativeMethods.FindWindow("MS_SIPBUTTON", "MS_SIPBUTTON");
            if (sipButton == IntPtr.Zero)
            {
                return;
            }

            var child = SELVEREN.CFX.NativeMethods.GetWindow(sipButton, SELVEREN.CFX.GetWindowFlags.GW_CHILD);
            if (child != IntPtr.Zero)
            {
                SELVEREN.CFX.NativeMethods.ShowWindow(child, visible ? SELVEREN.CFX.ShowWindowFlags.SW_SHOW : SELVEREN.CFX.ShowWindowFlags.SW_HIDE);
                SELVEREN.CFX.NativeMethods.ShowWindow(sipButton, visible ? SELVEREN.CFX.ShowWindowFlags.SW_SHOW : SELVEREN.CFX.ShowWindowFlags.SW_HIDE);
            }
        }

        /// <summary>
        /// Called by the filter on each SIP info message. It sets IsVisible from SIPF_ON and raises
        /// the visibility event in both branches, so handlers are called even when the message
        /// leaves IsVisible as it was.
        /// </summary>
        internal void CheckState()
        {
            var info = new SELVEREN.CFX.SIPINFO()
                       {
                           cbSize = (uint) Marshal.SizeOf(typeof (SELVEREN.CFX.SIPINFO)),
                           dwImDataSize = 0
                       };
            SELVEREN.CFX.NativeMethods.SipGetInfo(ref info);

            if (!HasFlag(info.fdwFlags, SELVEREN.CFX.SIPFFLAGS.SIPF_ON))
            {
                IsVisible = false;
                RaiseSoftInputPanelVisibilityChanged();
            }
            else if (HasFlag(info.fdwFlags, SELVEREN.CFX.SIPFFLAGS.SIPF_ON))
            {
                IsVisible = true;
                RaiseSoftInputPanelVisibilityChanged();
            }
        }

        internal void RaiseSoftInputMethodChanged()
        {
            if (_softInputMethodChanged != null)
            {
                // The sender is null, not the panel, for both events, so handlers must reach the
                // state through Default.
                _softInputMethodChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Callback for SipEnumIM, called once per reported input method. The name is read as a
        /// null-terminated Unicode string at the start of the record, and the CLSID as a Guid 520
        /// bytes further on.
        /// </summary>
        private int HandleInputMethod(IntPtr piminfo)
        {
            string name = Marshal.PtrToStringUni(piminfo);
            var clsid = (Guid) Marshal.PtrToStructure(new IntPtr(piminfo.ToInt64() + 520), typeof (Guid));
            TraceLogger.WriteLine(string.Format("Found input method: {0}, {1}", clsid, name));
            AvailableInputMethods.Add(new SoftInputMethod(name, clsid));
            return 1;
        }

        /// <summary>
        /// True only when every bit of flag is also set in flags; extra bits in flags do not
        /// matter. For example, flags 0b101 with flag 0b001 masks to 0b001, which equals flag, so
        /// the result is true; with flag 0b011 the mask is 0b001, so the result is false.
        /// </summary>
        private bool HasFlag(SELVEREN.CFX.SIPFFLAGS flags, SELVEREN.CFX.SIPFFLAGS flag)
        {
            SELVEREN.CFX.SIPFFLAGS result = (flags & flag);
            return result == flag;
        }

        private void RaiseSoftInputPanelVisibilityChanged()
        {
            if (_softInputPanelVisibilityChanged != null)
            {
                _softInputPanelVisibilityChanged(null, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Immutable pair of display name and CLSID, created only inside this assembly, here by
    /// HandleInputMethod.
    /// </summary>
    public sealed class SoftInputMethod
    {
        internal SoftInputMethod(string name, Guid id)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }
    }
}
