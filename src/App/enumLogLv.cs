namespace App
{
    /// <summary>
    /// ログレベル
    /// </summary>
    public enum enumLogLv
    {
        INFO,
        ERROR,
    }
}
