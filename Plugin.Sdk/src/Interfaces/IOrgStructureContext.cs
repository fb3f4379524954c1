using Plugin.Sdk.Models;

namespace Plugin.Sdk.Interfaces;

/// <summary>Контекст оргструктуры терминала.</summary>
public interface IOrgStructureContext
{
    /// <summary>Последний известный снимок оргструктуры; никогда не null.</summary>
    OrgStructureSnapshot Current { get; }
}
