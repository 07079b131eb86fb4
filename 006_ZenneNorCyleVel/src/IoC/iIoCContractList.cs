/*
 * Exposes a list of IoCContract entries for the program to read.
 */
using System.Collections.Generic;

namespace ZenneNor.CyleVel.IoC {
    public interface IIocContractList {
        List<IoCContract> Contracts { get; }
    }
}
