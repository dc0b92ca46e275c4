namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// The focus hand-off shared by the tabs' menu and the chrome menus: when a menu closes, the
    /// focus goes back to the tab's content once, unless the menu was closed by a press into the
    /// native content, which takes the focus itself.
    /// </summary>
    internal sealed class ShellPopupFocus
    {
        private bool mPass;
        private bool mPressPending;

        /// <summary>A menu closed: arms the hand-off unless a content press closed it.</summary>
        public void PopupClosed()
        {
            mPass = !mPressPending;
        }

        /// <summary>A press went into the native content: any armed hand-off is dropped.</summary>
        public void ContentPressed()
        {
            mPressPending = true;
            mPass = false;
        }

        /// <summary>The content press has been dealt with (edits committed, menus closed).</summary>
        public void ContentPressHandled()
        {
            mPressPending = false;
        }

        /// <summary>Returns whether a hand-off was armed, and uses it up.</summary>
        public bool TakePass()
        {
            bool pass = mPass;
            mPass = false;
            return pass;
        }
    }
}
