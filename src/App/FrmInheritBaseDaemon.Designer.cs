namespace App
{
    partial class FrmInheritBaseDaemon
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timMain = new System.Windows.Forms.Timer(this.components);
            this.lstReport = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // timMain
            // 
            this.timMain.Tick += new System.EventHandler(this.timMain_Tick);
            // 
            // lstReport
            // 
            this.lstReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstReport.Name = "lstReport";
            // 
            // FrmInheritBaseDaemon
            // 
            this.Controls.Add(this.lstReport);
            this.Name = "FrmInheritBaseDaemon";
            this.Load += new System.EventHandler(this.FrmInheritBaseDaemon_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmInheritBaseDaemon_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        protected System.Windows.Forms.Timer timMain;
        private System.Windows.Forms.ListBox lstReport;
    }
}
