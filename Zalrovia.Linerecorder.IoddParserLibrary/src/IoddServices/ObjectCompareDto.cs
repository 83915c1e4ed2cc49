/*
 * Accumulates the result of comparing two objects element by element. Each checkElement call
 * appends the pair to a running text. When the values differ or only one is null, it also records
 * the difference under the element name and clears compareEqual. Once false, compareEqual stays
 * false for all later checks. getCompareString and getCompareDifferenceString render the collected
 * results.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    /// <summary>
    /// collects the result of an element-wise comparison of two objects.
    /// </summary>
    internal class ObjectCompareDto
    {
        /// <summary>
        /// Every checked pair in call order, written as "[name:first=second];".
        /// </summary>
        private StringBuilder compareString;
        /// <summary>
        /// Maps element names to "first=second" for differing pairs only. A repeated name is stored
        /// under a new GUID-prefixed key, so Add does not throw on duplicates.
        /// </summary>
        private Dictionary<string, string> compareDifferenceElements;

        public Boolean compareEqual { get; set; }

        public ObjectCompareDto()
        {
            compareDifferenceElements = new Dictionary<string, string>();
            compareString = new StringBuilder();
            compareEqual = true;
        }
        
        /// <summary>
        /// Returns the live dictionary itself, so callers see later additions and any changes they
        /// make affect this object.
        /// </summary>
        public Dictionary<string, string> getCompareDifferenceElements(int pIndex)
        {
            return compareDifferenceElements;
        }

        /// <summary>
        /// Renders each difference as "[name:first=second]", one after another with no separator.
        /// </summary>
        public string getCompareDifferenceString()
        {
            StringBuilder differenceString = new StringBuilder();
            
            foreach (var key in compareDifferenceElements.Keys)
            {
                string value = this.compareDifferenceElements[key];
                differenceString.Append("[" + key + ":" + value + "]");
            }
            return differenceString.ToString();
        }

        public string getCompareString()
        {
            return compareString.ToString();
        }

        /// <summary>
        /// Example: checkElement("Id", 5, 7) appends "[Id:5=7];", sets compareEqual to false and
        /// records "Id" as "5=7". checkElement("Id", null, null) appends "[Id:null=null];" and
        /// records nothing. Equality uses the first object's Equals, so a boxed int 5 and a boxed
        /// long 5 count as different.
        /// </summary>
        public void checkElement(string pElementName, object pElement01, object pElement02)
        {
            compareString.Append("[" + pElementName + ":");
            if (pElement01 == null)
            {
                compareString.Append("null");
            }
            else
            {
                compareString.Append(pElement01);
            }

            compareString.Append("=");
            if (pElement02 == null)
            {
                compareString.Append("null");
            }
            else
            {
                compareString.Append(pElement02);
            }

            compareString.Append("];");
            if (pElement01 == null && pElement02 != null)
            {
                compareEqual = false;
                if (compareDifferenceElements.ContainsKey(pElementName))
                {
                    compareDifferenceElements.Add(Guid.NewGuid().ToString() + "." + pElementName, "null=" + (pElement02 != null ? pElement02.ToString() : null));
                }
                else
                {
                    compareDifferenceElements.Add(pElementName, "null=" + (pElement02 != null ? pElement02.ToString() : null));
                }
            }
            else if (pElement01 != null && pElement02 == null)
            {
                compareEqual = false;
                if (compareDifferenceElements.ContainsKey(pElementName))
                {
                    compareDifferenceElements.Add(Guid.NewGuid().ToString() + "." + pElementName, (pElement01 != null ? pElement01.ToString() : null) + "=null");
                }
                else
                {
                    compareDifferenceElements.Add(pElementName, (pElement01 != null ? pElement01.ToString() : null) + "=null");
                }
            }
            else if (pElement01 != null || pElement02 != null)
            {
                // Only updated while still true, so a mismatch found earlier is never cleared by a
                // later equal pair.
                if (this.compareEqual)
                {
                    if (pElement02 != null)
                    {
                        this.compareEqual = pElement01.Equals(pElement02);
                    }
                    else
                    {
                        this.compareEqual = false;
                    }
                }
                

                if (pElement02 != null && !pElement01.Equals(pElement02))
                {
                    if (compareDifferenceElements.ContainsKey(pElementName))
                    {
                        compareDifferenceElements.Add(Guid.NewGuid().ToString() + "." + pElementName, (pElement01 != null ? pElement01.ToString() : null) + "=" + (pElement02 != null ? pElement02.ToString() : null));
                    }
                    else
                    {
                        compareDifferenceElements.Add(pElementName, (pElement01 != null ? pElement01.ToString() : null) + "=" + (pElement02 != null ? pElement02.ToString() : null));
                    }
                }
                else if (pElement02 == null)
                {
                    if (compareDifferenceElements.ContainsKey(pElementName))
                    {
                        compareDifferenceElements.Add(Guid.NewGuid().ToString() + "." + pElementName, (pElement01 != null ? pElement01.ToString() : null) + "=null");
                    }
                    else
                    {
                        compareDifferenceElements.Add(pElementName, (pElement01 != null ? pElement01.ToString() : null) + "=null");
                    }
                }
            }
        }
    }
}
