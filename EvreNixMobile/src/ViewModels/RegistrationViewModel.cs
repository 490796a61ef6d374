/*
 * Backs the registration form: a school picked by list index, a name, an e-mail and a yes/no user
 * type, all prefilled from stored settings. The extra fields are expanded and checked only when a
 * school past the first entry is chosen and the service is not local. Validate reports an
 * out-of-range school index and, in that case, a blank name, a malformed e-mail or an out-of-range
 * user type.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Xamarin.Forms;
using EvreNix.DTO;
using EvreNix.Mobile.Services;
using EvreNix.Mobile.Helpers;
using EvreNix.Mobile.Properties;

namespace EvreNix.Mobile.ViewModels
{
    public class RegistrationViewModel : BaseViewModel
    {
        #region Fields

        private readonly IProgramService _programService;
        private int schoolIndex;
        private string name;
        private string email;
        private int userTypeIndex;
        private List<string> userTypes;
        private bool isExpanded;

        #endregion

        #region Properties

        /// <summary>
        /// Source list for the picker; SchoolId and SchoolIndex convert between a school's id and
        /// its position in this list.
        /// </summary>
        public List<School> Schools { get; set; }
		public int SchoolId
		{
			get
			{
				return Schools[SchoolIndex].Id;
			}
			set
			{
				// FindIndex gives -1 when no school has the id, and Validate reports that as a
				// school error.
				SchoolIndex = Schools.FindIndex(s => s.Id == value);
			}
		}

        public int SchoolIndex
        {
            get { return schoolIndex; }
            set
            {
                Set(ref schoolIndex, value, "SchoolIndex");
                // Index 0 keeps the form collapsed, while index 2 on a non-local service expands
                // it.
                IsExpanded = SchoolIndex > 0 && !_programService.IsLocal;
            }
        }

        public string Name
        {
            get { return name; }
            set { Set(ref name, value, "Name"); }
        }

        public string Email
        {
            get { return email; }
            set { Set(ref email, value, "Email"); }
        }

        public int UserTypeIndex
        {
            get { return userTypeIndex; }
            set { Set(ref userTypeIndex, value, "UserTypeIndex"); }
        }

        public List<string> UserTypes
        {
            get
            {
                // Built once, on the first read, from the enum's values in ascending order. Player
                // shows as the Yes text, Other as the No text and any other value as its own name.
                if (userTypes == null)
                {
                    userTypes = new List<string>();
                    foreach (UserType userType in Enum.GetValues(typeof(UserType)))
                    {
                        var userTypeStr = userType.ToString();
                        switch (userType)
                        {
                            case UserType.Player:
                                userTypeStr = Resources.Yes;
                                break;
                            case UserType.Other:
                                userTypeStr = Resources.No;
                                break;
                        }
                        userTypes.Add(userTypeStr);
                    }
                }
                return userTypes;
            }
        }

        public UserType UserType
        {
            get
            {
                // The picker index is cast straight to the enum, so each position is read as the
                // enum member with that numeric value.
                return (UserType)UserTypeIndex;
            }
            set
            {
                UserTypeIndex = (int)value;
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { Set(ref isExpanded, value, "IsExpanded"); }
        }

        #endregion

        public RegistrationViewModel(IProgramService programService)
        {
            _programService = programService;
            // The list starts empty, so the stored SchoolId matches nothing here and SchoolIndex
            // becomes -1, which also keeps the form collapsed.
            Schools = new List<School>();
			SchoolId = Helpers.Settings.SchoolId;
            UserType = (UserType)Helpers.Settings.UserType;
			Name = Helpers.Settings.Name;
			Email = Helpers.Settings.Email;
        }

        protected override void Validate()
        {
            base.Validate();

            if (SchoolIndex < 0 || SchoolIndex >= Schools.Count)
            {
                // A local service shows the program error text in place of the school error.
                SetError(_programService.IsLocal ? Resources.ErrorProgram : Resources.ErrorSchool);
            }

            if (SchoolIndex > 0 && !_programService.IsLocal)
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    SetError(Resources.ErrorName);
                }
                // The pattern accepts a quoted or dot-separated local part, then a bracketed IPv4
                // address or a domain name, and ignores case.
                if (string.IsNullOrWhiteSpace(Email) || !Regex.IsMatch(Email, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase))
                {
                    SetError(Resources.ErrorEmail);
                }
                if (UserTypeIndex < 0 || UserTypeIndex >= UserTypes.Count)
                {
                    SetError(Resources.ErrorUserType);
                }
            }
        }
    }
}
