namespace App
{
    /// <summary>
    /// システム情報（M_SYSTEM の KEY_ID をパスカルケースにした名前で保持）
    /// </summary>
    public class SystemInfo
    {
        /// <summary>処理周期（秒）</summary>
        public int SysCloseCy { get; set; }

        /// <summary>実績保存日数</summary>
        public int SysResultSaveDays { get; set; }

        /// <summary>DBバックアップ保存先</summary>
        public string SysDumpSavePath { get; set; }

        /// <summary>DBバックアップ保存日数</summary>
        public int SysDumpSaveDays { get; set; }

        /// <summary>月間実績データ保存先</summary>
        public string YmSaveFolder { get; set; }

        /// <summary>実績データ保存先</summary>
        public string JpSaveFolder { get; set; }

        /// <summary>SBファイル保存先</summary>
        public string SbSaveFolder { get; set; }

        /// <summary>SNパレ詰め情報ファイル保存先</summary>
        public string SnSaveFolder { get; set; }

        /// <summary>日締め要求</summary>
        public int SysDaycloseReq { get; set; }

        /// <summary>自動日締め</summary>
        public int SysAutoDayclose { get; set; }

        /// <summary>日締め時刻（HH:mm）</summary>
        public string SysDaycloseTm { get; set; }

        /// <summary>次回日締め日時</summary>
        public string SysNextDaycloseTm { get; set; }

        /// <summary>再起動要求</summary>
        public int SysRebootReq { get; set; }

        /// <summary>自動再起動</summary>
        public int SysAutoReboot { get; set; }

        /// <summary>再起動時刻（HH:mm）</summary>
        public string SysRebootTm { get; set; }

        /// <summary>次回再起動日時</summary>
        public string SysNextRebootTm { get; set; }

        /// <summary>SSMプロファイル</summary>
        public string SysSsmProfile { get; set; }

        /// <summary>SSMターゲットID</summary>
        public string SysSsmTargetId { get; set; }

        /// <summary>SSMリモートポート</summary>
        public int SysSsmRemotePort { get; set; }

        /// <summary>SSMローカルポート</summary>
        public int SysSsmLocalPort { get; set; }

        /// <summary>ソート表保存先</summary>
        public string SysSortCdSaveFolder { get; set; }

        /// <summary>ソート表URL</summary>
        public string SysSortCdUrl { get; set; }
    }
}
