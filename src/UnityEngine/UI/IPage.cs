using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// The subcomponent of all objects which should be switchable as a page.
    /// </summary>
    public interface IPage
    {
        /// <summary>
        /// Called with the index of the page to switch to.
        /// </summary>
        void ShowPage(Int32 index);
    }
}
