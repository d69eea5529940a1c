/*
 * Holds app-wide state: the root and active development info, the user's email, and a
 * plots-updated callback. The two properties write through the base class's SetProperty.
 */
using System;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.ViewModels
{
    public class ApplicationViewModel : ViewModel<ApplicationViewModel>
    {
        public RootDevelopmentInfo RootDevelopmentInfo;

        private DevelopmentInfo _activeDevelopmentInfo;
        private string _userEmail;

        public DevelopmentInfo ActiveDevelopmentInfo
        {
            get => _activeDevelopmentInfo;
            set => SetProperty(ref _activeDevelopmentInfo, value);
        }

        public string UserEmail
        {
            get => _userEmail;
            set => SetProperty(ref _userEmail, value);
        }

        /// <summary>
        /// This is a public delegate field rather than an event, so any holder can invoke or
        /// replace it.
        /// </summary>
        public Action PlotsUpdated;
    }
}
