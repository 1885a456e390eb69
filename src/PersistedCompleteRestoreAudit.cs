/// <summary>
/// A BaseCommsPersistence record for a completed restore audit, adding no fields of its own.
/// </summary>
public class PersistedCompleteRestoreAudit : BaseCommsPersistence
{
}
