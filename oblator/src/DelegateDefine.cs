/*
 * Declares two delegate types for click handlers, each taking a sender object and EventArgs in the
 * usual event-handler shape.
 */
using CefSharp.WinForms;
using oblator.tools;
using System;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace oblator
{
    public delegate void BtnAccount_ClickHandler(object sender, EventArgs e);
    public delegate void BtnDelete_ClickHandler(object sender, EventArgs e);
}
