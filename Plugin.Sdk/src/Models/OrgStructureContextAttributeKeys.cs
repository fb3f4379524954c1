using System;
using System.Collections.Generic;

namespace Plugin.Sdk.Models;

/// <summary>Набор ключей доп. атрибутов, которые плагин хочет видеть в доменных узлах org-structure.</summary>
public sealed class OrgStructureContextAttributeKeys
{
    public OrgStructureContextAttributeKeys(IReadOnlyCollection<string> keys)
    {
        // Null becomes an empty collection, so Keys is never null.
        Keys = keys ?? Array.Empty<string>();
    }

    /// <summary>Запрошенные ключи («mainoffice_registration_number» и т.п.).</summary>
    public IReadOnlyCollection<string> Keys { get; }
}
