using System.Collections.Generic;

namespace MassLynxClassLibrary
{
    /// <summary>
    /// The members that the records of every library kind share.
    /// </summary>
    public interface ILibraryRecord
    {
        string Name { get; }
        string Formula { get; }
        string CAS { get; }
        string Info { get; }
        string CompoundMass { get; }
        float Mass { get; }
        float CV { get; }
        string Synonyms { get; }
        string Comments { get; }
        int SpectrumLength { get; }
        List<MassLynxClassLibrary.Library.MassIntensityPair> GetMassIntenstiyPairs(int maxNumber);
    }
}
