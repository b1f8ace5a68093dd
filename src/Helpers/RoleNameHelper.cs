/*
 * Decides whether a role name is an admin role by trimming it, lowercasing it under the invariant,
 * current and Turkish cultures, and matching any result against a fixed list.
 */
using System.Collections.Frozen;
using System.Globalization;
using System.Linq;

namespace Dashboard.Backend.BLL.Helpers;

public static class RoleNameHelper
{
    private static readonly string[] AdminRoleNames =
    [
        "admin",
        "systemadmin",
    ];

    public static bool IsAdminRoleName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        var trimmed = name.Trim();
        // Under tr-TR, "ADMİN" lowercases to "admin", while "ADMIN" gives dotless "admın", which
        // the invariant form still covers.
        var candidates = new[]
        {
            trimmed.ToLowerInvariant(),
            trimmed.ToLower(CultureInfo.CurrentCulture),
            ToLowerTurkish(trimmed),
        };

        return candidates.Any(c => c is not null && AdminRoleNames.Contains(c));
    }

    private static string? ToLowerTurkish(string value)
    {
        try
        {
            return value.ToLower(CultureInfo.GetCultureInfo("tr-TR"));
        }
        catch (CultureNotFoundException)
        {
            return null;
        }
    }
}
