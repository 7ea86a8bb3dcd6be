/*
 * Summarises a procurator for notary use with an identifying number, names, an executing flag and
 * a string-keyed map of active associations.
 */
namespace Ixdalor.Directory.Notary.Dto
{
    using System.Collections.Generic;

    public class ProcuratorNotaryDto
    {
        public string UniqueNumberOfAssociated { get; set; }

        public string Name { get; set; }

        public string SecondName1 { get; set; }

        public string SecondName2 { get; set; }

        public bool IsExecuting { get; set; }

        private Dictionary<string, string> activeAssociations;

        /// <summary>
        /// Has no setter: the dictionary is created on first read, so readers never get null and
        /// must fill the returned instance instead of replacing it.
        /// </summary>
        public Dictionary<string, string> ActiveAssociations
        {
            get
            {
                if (activeAssociations == null) activeAssociations = new Dictionary<string, string>();
                return activeAssociations;
            }
        }
    }
}
