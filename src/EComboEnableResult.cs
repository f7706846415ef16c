namespace Code.GameContents
{
    /// <summary>
    /// What ComboEffectBase.Enable did: a higher tier of the combo came on, or nothing new.
    /// </summary>
    public enum EComboEnableResult
    {
        Unchanged,
        Changed_NewEffectEnabled
    }
}
