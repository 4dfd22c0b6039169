// Permission markers of the equipment platform.
using System;

namespace BRAVANIA.Core.Security;

/// <summary>Marks an operation that deliberately runs without a permission check, with the reason why.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class NoPermissionAttribute : Attribute
{
    public NoPermissionAttribute(string reason)
    {
        Reason = reason;
    }

    public string Reason { get; }
}
