namespace Braroro.Elvovia.TC.Omnia.DalneRa.Data
{
    /// <summary>
    /// Marks the entities that a repository stores.
    /// </summary>
    public interface IPersistenceEntity
    {
    }
}
