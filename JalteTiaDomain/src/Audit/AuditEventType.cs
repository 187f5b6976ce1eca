namespace JalteTia.Domain.Audit;

public enum AuditEventType
{
    CashierCreated,
}
