using System;
using System.Windows;
using RALBEVAN.Framework;

namespace RALLAREX.SoundTools.Design.UserControls
{
    /// <summary>
    /// Runs an operation while it is shown: it starts the operation once loaded and closes when
    /// the operation completes, so a modal ShowDialog returns after the operation.
    /// </summary>
    public partial class ProgressWindow : Window
    {
        private readonly IProgressOperation mOperation;

        public ProgressWindow(IProgressOperation operation)
        {
            mOperation = operation;
            mOperation.Complete += (sender, e) => Close();
            InitializeComponent();
            Loaded += (sender, e) => mOperation.Start();
        }
    }
}
