/*
 * Holds the org-structure chain from terminal group up to organization. The shared Empty instance
 * has IsAvailable false and no nodes. Each node carries an id, a name, an active flag and an
 * attribute dictionary.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Sdk.Models;

public sealed class OrgStructureSnapshot
{
    public static OrgStructureSnapshot Empty { get; } = new();

    public bool IsAvailable { get; set; }

    public OrgStructureNode TerminalGroup { get; set; }

    public OrgStructureNode Unit { get; set; }

    public OrgStructureNode Brand { get; set; }

    public OrgStructureNode Organization { get; set; }
}

public sealed class OrgStructureNode
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public bool IsActive { get; set; }

    public Dictionary<string, string> Attributes { get; set; }
}
