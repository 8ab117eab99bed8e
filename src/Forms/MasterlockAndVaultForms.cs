namespace Cysazo.Forms;

/// <summary>
/// Create, Verify and Change select how a master password dialog behaves.
/// </summary>
public enum MasterPasswordMode { Create, Verify, Change }
