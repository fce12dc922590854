/*
 * Holds the parsed network collections keyed by long id. Every dictionary starts null, so each
 * must be assigned before it is read. Prohibited turns use the same turn type.
 */
namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network {
#nullable disable
  using System.Collections.Generic;

  public class DaltavanData {
    #region Properties

    public Dictionary<long, DaltavanArea> Areas { get; set; } = null;
    public Dictionary<long, DaltavanNode> Nodes { get; set; } = null;
    public Dictionary<long, DaltavanLink> Links { get; set; } = null;
    public Dictionary<long, DaltavanTurn> Turns { get; set; } = null;
    public Dictionary<long, DaltavanTurn> ProhibitedTurns { get; set; } = null;

    #endregion Properties
  }
}
