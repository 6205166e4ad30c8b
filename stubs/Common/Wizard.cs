// Stand-in for the maker's Common library (not available here): the page wizard and its navigation control.
using System.Windows;
using System.Windows.Controls;
using Common.Wizard.Delegates;
using Common.Wizard.Interfaces;

namespace Common
{
    public interface IWizardPage
    {
        IWizardPage Next { get; set; }
        IWizardPage Prev { get; set; }
        string HelpTopic { get; }

        /// nextPage tells the direction: true towards Next, false towards Prev.
        bool CanLeavePage(bool nextPage);
        void OnLeave(bool nextPage);
        void OnEnter(bool nextPage);
        void OnEntered(bool nextPage);
    }

    /// The buttons under the wizard's pages.
    public interface INavigationControl
    {
        event RoutedEventHandler NextClick;
        event RoutedEventHandler PrevClick;
        event RoutedEventHandler AbortClick;
        event HelpClickHandler HelpClick;
        string HelpTopic { get; set; }
        bool PreviousButtonEnabled { get; set; }
        Visibility Visibility { get; set; }
    }
}

namespace Common.Wizard.Delegates
{
    public delegate void AbortClickHandler(object sender, IWizardPage currentPage);
    public delegate void HelpClickHandler(object sender, string helpTopic);
}

namespace Common.Wizard.Interfaces
{
    public interface IWizard
    {
        INavigationControl NavigationControl { get; }
        IWizardPage CurrentPage { get; set; }
        event AbortClickHandler AbortClick;
        event HelpClickHandler HelpClick;
        void NextPage();
        void PreviousPage();
        void ShowNavigationControl(bool animated);
        void HideNavigationControl(bool animated);
    }
}

namespace Common.Wizard
{
    /// Shows the current page above the navigation control and moves along the pages' Next and Prev links.
    public class DefaultWizard : UserControl, IWizard
    {
        private readonly DockPanel m_Panel = new DockPanel();
        private readonly ContentControl m_PageHost = new ContentControl();
        private INavigationControl m_NavigationControl;
        private IWizardPage m_CurrentPage;

        public event AbortClickHandler AbortClick;
        public event HelpClickHandler HelpClick;

        public DefaultWizard()
        {
            m_Panel.Children.Add(m_PageHost);
            Content = m_Panel;
        }

        public INavigationControl NavigationControl
        {
            get { return m_NavigationControl; }
            set
            {
                if (m_NavigationControl != null)
                {
                    m_NavigationControl.NextClick -= NavigationControl_NextClick;
                    m_NavigationControl.PrevClick -= NavigationControl_PrevClick;
                    m_NavigationControl.AbortClick -= NavigationControl_AbortClick;
                    m_NavigationControl.HelpClick -= NavigationControl_HelpClick;
                    m_Panel.Children.Remove(m_NavigationControl as UIElement);
                }
                m_NavigationControl = value;
                if (value == null)
                    return;
                value.NextClick += NavigationControl_NextClick;
                value.PrevClick += NavigationControl_PrevClick;
                value.AbortClick += NavigationControl_AbortClick;
                value.HelpClick += NavigationControl_HelpClick;
                UIElement element = value as UIElement;
                if (element != null)
                {
                    DockPanel.SetDock(element, Dock.Bottom);
                    m_Panel.Children.Insert(0, element);
                }
                UpdateNavigationControl();
            }
        }

        /// Setting a page enters it (OnEnter, shown, OnEntered) as when moving forward to it.
        public IWizardPage CurrentPage
        {
            get { return m_CurrentPage; }
            set { Enter(value, true); }
        }

        public void NextPage()
        {
            Move(true);
        }

        public void PreviousPage()
        {
            Move(false);
        }

        /// Nothing happens when the current page may not be left; the page is left even when it links to no page.
        private void Move(bool forward)
        {
            IWizardPage page = m_CurrentPage;
            if (page == null || !page.CanLeavePage(forward))
                return;
            page.OnLeave(forward);
            IWizardPage target = forward ? page.Next : page.Prev;
            if (target != null)
                Enter(target, forward);
        }

        private void Enter(IWizardPage page, bool forward)
        {
            m_CurrentPage = page;
            if (page != null)
                page.OnEnter(forward);
            UpdateNavigationControl();
            m_PageHost.Content = page;
            if (page != null)
                page.OnEntered(forward);
        }

        private void UpdateNavigationControl()
        {
            if (m_NavigationControl == null || m_CurrentPage == null)
                return;
            m_NavigationControl.HelpTopic = m_CurrentPage.HelpTopic;
            m_NavigationControl.PreviousButtonEnabled = m_CurrentPage.Prev != null;
        }

        public void ShowNavigationControl(bool animated)
        {
            if (m_NavigationControl != null)
                m_NavigationControl.Visibility = Visibility.Visible;
        }

        public void HideNavigationControl(bool animated)
        {
            if (m_NavigationControl != null)
                m_NavigationControl.Visibility = Visibility.Collapsed;
        }

        private void NavigationControl_NextClick(object sender, RoutedEventArgs e)
        {
            NextPage();
        }

        private void NavigationControl_PrevClick(object sender, RoutedEventArgs e)
        {
            PreviousPage();
        }

        private void NavigationControl_AbortClick(object sender, RoutedEventArgs e)
        {
            if (AbortClick != null)
                AbortClick(this, m_CurrentPage);
        }

        private void NavigationControl_HelpClick(object sender, string helpTopic)
        {
            if (HelpClick != null)
                HelpClick(this, m_CurrentPage != null ? m_CurrentPage.HelpTopic : helpTopic);
        }
    }
}
