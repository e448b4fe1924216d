// Example of the FDT frame's part (stand-in for the frame): creates the device UI's ActiveX control, calls Init with the
// stand-in DTM and shows it in a form; the control's Close button asks this frame to close, and closing calls PrepareToRelease.
// Run "FdtFrameExample About" for the About view.
namespace FdtFrameExample
{
    using System;
    using System.Windows.Forms;
    using DTMFSx400HART.Ui;
    using Jigfdt.Fdt100;
    using uDTMBase.Dtm;

    public class FrameForm : Form, IFdtContainer, IFdtActiveX
    {
        private readonly uFdiDtmActivexControl _Control = new uFdiDtmActivexControl();
        private readonly DtmBusinessObject _Dtm = new DtmBusinessObject(new InMemoryDevice());
        private readonly string _InvokeId = Guid.NewGuid().ToString();

        public FrameForm(string functionCall)
        {
            this.Text = "FDT frame example";
            this.Width = 900;
            this.Height = 600;
            this._Dtm.FdtContainer = this;
            this.Controls.Add(this._Control);
            this.Shown += (sender, e) =>
            {
                this._Control.Init(this._InvokeId, functionCall, this._Dtm);
                this._Dtm.Connect();
            };
            this.FormClosing += (sender, e) => e.Cancel = !this._Control.PrepareToRelease();
        }

        public bool CloseActiveXControlRequest(string invokeId)
        {
            if (invokeId != this._InvokeId)
            {
                return false;
            }

            this.BeginInvoke(new Action(this.Close));
            return true;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new FrameForm(args.Length > 0 ? args[0] : "Online Parameterize"));
        }
    }
}
