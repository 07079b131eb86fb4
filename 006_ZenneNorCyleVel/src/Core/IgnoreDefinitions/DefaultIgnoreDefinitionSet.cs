/*
 * Holds the fixed list of ignore definitions built in its constructor. The list is quarantine,
 * file filters, temporary items, and a composite that wraps only the in-access definition. Because
 * that composite has a single child, its all-must-ignore rule gives exactly that child's answer.
 */
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.IgnoreDefinitions {
    internal class DefaultIgnoreDefinitionSet : IIgnoreDefinitionSet {
        private readonly IIgnoreDefinition[] defaultSet;

        public DefaultIgnoreDefinitionSet() {
            defaultSet = new IIgnoreDefinition[] {
                new QuarantineIgnoreDefinition(),
                new FileFilterIgnoreDefinition(),
                new TemporaryIgnoreDefinition(),
                new ComposedIgnoreDefinition(new List<IIgnoreDefinition> {
                        new FileSystemItemInAccessIgnoreDefinition()
                    }.ToArray())
            };
        }

        /// <summary>
        /// Returns the same array instance on every call, so changes made by a caller to its
        /// elements are seen by later readers.
        /// </summary>
        public IIgnoreDefinition[] IgnoreDefinitions => defaultSet;
    }
}
