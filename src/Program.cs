/*
 * Runs a hidden Windows Forms window that, when first shown, checks whether PTP devices can be
 * controlled and, if so, opens a WCF service host. The service lets clients enable or disable a
 * device by hardware ID. Main starts the form on its own thread. Start can instead run it on a
 * background STA thread, and Stop shuts it down from another thread.
 */
using System.Threading;
using System;
using System.Windows;
using System.Windows.Forms;
using System.ServiceModel;
using StaticTools;

namespace FlipControlPTP
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FlipControlPTPForm());
        }

        public class FlipControlPTPForm : System.Windows.Forms.Form
        {
            private static FlipControlPTPForm mInstance;
            /// <summary>
            /// 要求 notifier run on its independent thread, and never stop until main process exits
            /// </summary>
            public static void Start()
            {
                Thread thread = new Thread(runForm);
                // Windows Forms needs an STA thread for its message loop, and a background thread
                // does not keep the process alive on exit.
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
            }

            /// <summary>
            /// Use Invoke to close form
            /// </summary>
            public static void Stop()
            {
                // mInstance is assigned only in SetVisibleCore, so calling Stop before the form
                // has been shown throws.
                if (mInstance == null)
                {
                    throw new InvalidOperationException("Notifier not started");
                }
                // Invoke runs endForm on the form's own thread, which owns the window.
                mInstance.Invoke(new MethodInvoker(mInstance.endForm));
            }

            private static void runForm()
            {
                Application.Run(new FlipControlPTPForm());
            }

            public FlipControlPTPForm()
            {
                this.Name = "FlipControlPTPForm";
            }

            private void endForm()
            {
                Close();
                Application.Exit();
            }

            protected override void SetVisibleCore(bool value)
            {
                // Setup runs only on the first visibility change, because mInstance is assigned
                // right after it.
                if (mInstance == null)
                {
                    // Creates a window handle even though the window never appears; Invoke in Stop
                    // needs one.
                    this.CreateHandle();
                    // 检查是否支持PTP设备的控制
                    if (Tools.CheckSupportPTPDevice())
                    {
                        ServiceHost host = new ServiceHost(typeof(FlipPTPServer));
                        host.Open();
                    }
                    else
                    {
                        Close();
                    }
                }

                mInstance = this;
                // Overriding the requested value keeps the window hidden even when Application.Run
                // asks to show it.
                value = false;
                base.SetVisibleCore(value);
            }
            protected override void WndProc(ref Message m)
            {
                base.WndProc(ref m);
            }
        }
    }

    /// <summary>
    /// A single service object handles every call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class FlipPTPServer : IFlipPTPServer
    {
        public bool Initial()
        {
            return true;
        }


        public bool SetPTPStatus(string hardwareID , bool enable)
        {
            // Returns DeviceHelper's success flag unchanged.
            return DeviceHelper.SetDeviceEnabledByHardwareID(Tools.HIDGUID, hardwareID, enable);
        }

    }

    [ServiceContract]
    internal interface IFlipPTPServer
    {
        [OperationContract]
        bool Initial();
        [OperationContract]
        bool SetPTPStatus(string hardwareID, bool enable);
    }
}
