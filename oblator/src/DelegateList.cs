/*
 * Declares two event-handler delegate types, both taking a sender and EventArgs.
 */
using System;

namespace oblator
{
    public delegate void BtnTabClose_ClickHandler(object sender, EventArgs e);
    public delegate void BtnTab_ClickHandler(object sender, EventArgs e);
}
