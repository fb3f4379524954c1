/*
 * Holds the most recent org-structure snapshot. Replace swaps it in and turns null into the shared
 * Empty instance, so Current never returns null.
 */
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;

namespace Plugin.Sdk.Services;

/// <summary>Контекст оргструктуры: <see cref="Current"/> возвращает последний переданный снимок.</summary>
public sealed class OrgStructureContextService : IOrgStructureContext
{
    private OrgStructureSnapshot _current = OrgStructureSnapshot.Empty;

    public OrgStructureSnapshot Current => _current;

    internal void Replace(OrgStructureSnapshot snapshot)
    {
        _current = snapshot ?? OrgStructureSnapshot.Empty;
    }
}
