/// <summary>
/// How a profile operation runs. Real applies it; DryRun runs every check and reports the result
/// without changing anything.
/// </summary>
public enum OpTypes
{
    Real,
    DryRun,
}
