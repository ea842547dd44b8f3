namespace App
{
    /// <summary>
    /// バインドパラメータの型
    /// </summary>
    public enum DbParameterType
    {
        nVarChar,
        Char,
    }
}
