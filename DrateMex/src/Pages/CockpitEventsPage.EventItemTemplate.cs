/*
 * Walks from an owner element up its Parent chain, either yielding each ancestor or looking up a
 * resource key in the nearest VisualElement's resources before falling back to application
 * resources.
 */
#pragma warning disable 1591

using Xamarin.Forms;

namespace DrateMex.Pages {
    
    
    /// <summary>
    /// CockpitEventsPage
    /// </summary>
    public partial class CockpitEventsPage : global::Xamarin.Forms.ContentView {
        
        private sealed partial class EventItemTemplate {
            
            /// <summary>
            /// Start of every upward walk; if null, parentValues is empty and FindResource checks
            /// only application resources.
            /// </summary>
            private readonly Element owner;
            
            internal EventItemTemplate(Element owner) {
                this.owner = owner;
            }
            
            /// <summary>
            /// Lazily yields the owner first, then each ancestor, re-walking the chain on every
            /// enumeration.
            /// </summary>
            private System.Collections.Generic.IEnumerable<object> parentValues {
                get {
                    for (var element = owner; element != null; element = element.Parent) {
                        yield return element;
                    }
                }
            }
            
            private object FindResource(string key) {
                for (var element = owner; element != null; element = element.Parent) {
                    // The closest ancestor defining the key wins; non-VisualElement ancestors are
                    // skipped.
                    if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value)) {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue)) {
                    return appValue;
                }
                // Null also results when the key is stored with a null value.
                return null;
            }
        }
    }
}

#pragma warning restore 1591
