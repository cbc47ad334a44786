/*
 * Drives a change-password dialog. It checks the new password against the user's length and
 * complexity settings, verifies the old password and the reuse history, and then changes the
 * password either in Active Directory or through the CDS account provider. Afterwards it records
 * the change and refreshes the session state. Setting NewPassword or ConfirmPassword runs
 * ValidateProperty; with DefaultValidator in use, this updates the Check flags that ApplyCommand's
 * CanExecute reads. ApplyPasswordChange locks the view, runs full validation and chains the server
 * work into stages, returning to the captured synchronization context for window events and error
 * reporting.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.CDS;
using ApplicationControl.Core.Extensions;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.Profile;
using ApplicationControl.Core.SSO;
using ApplicationInterfaceLib.Core;
using SelsaLia.Core;
using SelsaLia.Core.Extensions;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.UI.Validations;
using FluentValidation;
using FluentValidation.Results;
using Interop.AnyModalCaptureCLR;
using log4net;
using WelreVan.Common.Core;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
	public class ChangePasswordViewModel : BaseViewModel
	{
		#region Constants and Fields
		
		public event Action OnClose;
		public event Action OnHide;

		/// <summary>
		/// Applied after each of the first three stages of the apply chain.
		/// </summary>
		public const int SERVER_TIMEOUT_SECONDS = 25;

		private static readonly ILog _log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		private readonly string WRONG_OLD_PASSWORD;
		private readonly string REPEATED_PASSWORD;

		private readonly IServerConnection _connection;
		/// <summary>
		/// A working copy of the session connection. The old and new passwords are set on it for
		/// verification and reset, while _connection changes only for USER sign-ins.
		/// </summary>
		private readonly IServerConnection _connectionClone;
		private readonly bool _isLoggedUsrAdmin;
		private readonly UserSessionDetails _sessionDetails;
		private readonly UserDefaults _userDefaults;
		private readonly IObjectId _userOid;
		private readonly SSOApplication _ssoSourceApp;
		private readonly ICdsFactory _cdsFactory;
		private readonly IActiveDirectoryMethods activeDirectoryMethods;
		private readonly IDataProtection dataProtection;

		private bool _lockView = false;
		private string _oldPassword;
		private string _newPassword;
		private string _confirmPassword;

		private bool _checkedNewPasswordConfirmed;
		private bool _checkedLength;
		private bool _checkedAtLeast3;
		private bool _checkLowercase = false;
		private bool _checkUppercase = false;
		private bool _checkNumeric = false;
		private bool _checkSpecial = false;

		private bool _isFullWindow;

		#endregion

		#region Constructors and Destructors

		public ChangePasswordViewModel(UserSessionDetails sessionDetails, ICdsFactory cdsFactoy, IActiveDirectoryMethods activeDirectoryMethods, IDataProtection dataProtection)
		{
			// When either value is missing, the constructor stops after showing an error and
			// leaves every readonly field null; ApplyCommand's CanExecute then returns false on
			// the null _userDefaults.
			if ( sessionDetails.AccountSettings == null || sessionDetails.UserDefaults == null )
			{
				// This means the window was opened prior to the profile loaded in memory. Sonce all required information
				// can be got only from those, we cannot proceed
				Notification.ShowDialog( new DialogRequest( Localization.Get( "ChangePassword.Error.NotReadyYet" ) )
				{
					Title = Localization.Get("Common.ErrorDialogTitle"),
					Buttons = MessageBoxButton.OK
				} );
				_log.Error( "cannot show Change Password window since the UserDefaults are still null" );
				ShouldNotOpen = true;
				return;
			}

			_cdsFactory = cdsFactoy;
			this.activeDirectoryMethods = activeDirectoryMethods;
			this.dataProtection = dataProtection;

			_sessionDetails = sessionDetails;
			_connection = sessionDetails.ServerConnection;
			_connectionClone = _connection.Clone();

			// For sign-ins not sourced from USER, the clone's user name is replaced by the login
			// name, and the later verification, reset and Active Directory calls use that name.
			if ( sessionDetails.SsoSourceApp != SSOApplication.USER )
			{
				_connectionClone.userName = sessionDetails.LoginName;
			}

			_userOid = sessionDetails.AccountSettings.UserOid;
			_isLoggedUsrAdmin = sessionDetails.IsAdmin;
			_userDefaults = sessionDetails.UserDefaults;

			ComplexRules = _userDefaults.RequireComplexPassword;

			_ssoSourceApp = sessionDetails.SsoSourceApp;

			// The label shows MinPasswordLength and a fixed upper bound of 20, the same bounds as
			// the length check in DefaultValidator.
			LengthLabelText = Localization.GetFormat( "ChangePassword.Rule.Length" , Convert.ToString( _userDefaults.MinPasswordLength ) , "20" );

			WRONG_OLD_PASSWORD = Localization.Get( "ChangePassword.Error.OldWrong" );
			// NotReusable selects a generic message; otherwise the message includes ReuseLimit,
			// the same choice of limit that IsPasswordAlreadyUsed makes.
			REPEATED_PASSWORD = _userDefaults.NotReusable
									? Localization.Get( "ChangePassword.Error.Dupe" )
									: Localization.GetFormat( "ChangePassword.Error.DupeSpecific" , Convert.ToString( _userDefaults.ReuseLimit ) );

			_log.Info( string.Format( "ChangePasswordWindowViewModel: _userName[{0}], _userOid[{1}], _isLoggedUsrAdmin[{2}], _sso[{3}]" , _connectionClone.userName , _userOid , _isLoggedUsrAdmin , _ssoSourceApp ) );
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Informs ShowDialog if it should not be opened
		/// </summary>
		public bool ShouldNotOpen { get; private set; }

		public bool SuccessfullyChanged { get; private set; }

		public string LengthLabelText { get; }

		public bool ComplexRules { get; }

		public bool LockView
		{
			get => _lockView;
			set
			{
				_lockView = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// A new Command is created on every read.
		/// </summary>
		public ICommand OpenHelp => new Command( () => HelpProvider.ShowHelp( HelpTopicID ) );

		public HelpTopicIds HelpTopicID
		{
			get
			{
				return HelpTopicIds.Tab_Profile_ChangePassword;
			}
		}


		public string OldPassword
		{
			get => _oldPassword;
			set
			{
				_oldPassword = value;
				NotifyPropertyChanged();
				// The old password has no validation rule, so only CanExecute is re-evaluated.
				ApplyCommand.TriggerCanExecuteReevaluation();
			}
		}

		public string NewPassword
		{
			get => _newPassword;
			set
			{
				_newPassword = value;
				NotifyPropertyChanged();
				// The result is discarded; the call is made for the Check flags that the
				// property's custom rule sets on this instance.
				ValidateProperty( nameof( NewPassword ) );
				ApplyCommand.TriggerCanExecuteReevaluation();
			}
		}

		public string ConfirmPassword
		{
			get => _confirmPassword;
			set
			{
				_confirmPassword = value;
				NotifyPropertyChanged();
				// This run only refreshes whether the two entries match.
				ValidateProperty( nameof( ConfirmPassword ) );
				ApplyCommand.TriggerCanExecuteReevaluation();
			}
		}
		
		public bool CheckNewPasswordConfirmed
		{
			get => _checkedNewPasswordConfirmed;
			set
			{
				_checkedNewPasswordConfirmed = value;
				NotifyPropertyChanged();
			}
		}

		public bool CheckLength
		{
			get => _checkedLength;
			set
			{
				_checkedLength = value;
				NotifyPropertyChanged();
			}
		}

		public bool CheckAtLeast3
		{
			get => _checkedAtLeast3;
			set
			{
				_checkedAtLeast3 = value;
				NotifyPropertyChanged();
			}
		}

		public bool CheckLowercase
		{
			get => _checkLowercase;
			set
			{
				_checkLowercase = value;
				NotifyPropertyChanged();
			}
		}

		public bool CheckUppercase
		{
			get => _checkUppercase;
			set
			{
				_checkUppercase = value;
				NotifyPropertyChanged();
			}
		}

		public bool CheckNumeric
		{
			get => _checkNumeric;
			set
			{
				_checkNumeric = value;
				NotifyPropertyChanged();
			}
		}

		public bool CheckSpecial
		{
			get => _checkSpecial;
			set
			{
				_checkSpecial = value;
				NotifyPropertyChanged();
			}
		}

		public bool IsFullWindow
		{
			get { return _isFullWindow; }
			set
			{
				_isFullWindow = value;
				NotifyPropertyChanged();
			}
		}

		#endregion

		#region Commands

		private GenericCommand _applyCommand;
		public GenericCommand ApplyCommand => _applyCommand ?? (_applyCommand = new GenericCommand( _ => ApplyPasswordChange() , _ =>
		{
			// Null only when the constructor stopped early, so the dialog can never apply in that
			// state.
			if ( _userDefaults == null )
			{
				return false;
			}
			// When complex passwords are required, at least three character classes are needed in
			// addition to the length and match checks; the individual class flags do not affect
			// CanExecute.
			if ( _userDefaults.RequireComplexPassword )
			{
				return CheckAtLeast3 && CheckLength && CheckNewPasswordConfirmed;
			}
			return CheckLength && CheckNewPasswordConfirmed;
		} ) );

		private GenericCommand _cancelCommand;
		public GenericCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new GenericCommand( _ => Close() , _ => true ) );

		#endregion

		#region Private Methods

		private void ApplyPasswordChange()
		{
			// The view stays locked for the whole operation. It is unlocked on a validation
			// failure or in the error handler, and stays locked on success because the window is
			// closed.
			LockView = true;

			// Full validation also rebuilds Errors and HasErrors through the base class.
			var result = Validate();
			if ( !result.IsValid )
			{
				LockView = false;
				return;
			}

			// First stage, off the UI thread: verifies the old password and the reuse history,
			// then changes the password in Active Directory only for directory sign-ins; other
			// sign-ins leave the change to PersistPasswordChange.
			Task.Run( () =>
			          {
				          // Passwords are logged only as asterisks of the same length; for
				          // example, a 9-character password appears as nine asterisks.
				          _log.Info( string.Format( "ChangePasswordWindowViewModel.applyPasswordChange: {0} -> {1}" , new string( '*' , OldPassword.Length ) , new string( '*' , NewPassword.Length ) ) );

				          if ( !IsOldPasswordValid() )
				          {
					          // A PasswordChangeException carries a message meant for the user;
					          // InformSpecificError shows it and keeps the dialog open.
					          throw new PasswordChangeException( WRONG_OLD_PASSWORD );
				          }
				          if ( IsPasswordAlreadyUsed() )
				          {
					          throw new PasswordChangeException( REPEATED_PASSWORD );
				          }
				          if ( _ssoSourceApp != SSOApplication.ACTIVE_DIRECTORY )
				          {
					          return;
				          }

				          string err;
				          var retcode = activeDirectoryMethods.SetUserPassword( _connectionClone.userName , OldPassword , NewPassword , out err );
				          // When Active Directory rejects the credentials, this is reported the
				          // same way as a wrong old password.
				          if ( retcode == ActiveDirectoryResultValue.AuthFailed )
				          {
					          _log.Error( "ChangePasswordControl.ActiveDirectoryMethods.SetUserPassword:: AuthFailed" );
					          throw new PasswordChangeException( WRONG_OLD_PASSWORD );
				          }
				          if ( retcode != ActiveDirectoryResultValue.Success )
				          {
					          _log.Error( string.Format( "ChangePasswordControl.ActiveDirectoryMethods.SetUserPassword:: {0}" , retcode ) );
					          // A connection failure is raised as a plain Exception, so it takes
					          // the generic error path that closes the dialog; other codes show
					          // the directory's message.
					          if ( retcode == ActiveDirectoryResultValue.ServerConnectException )
					          {
						          throw new Exception( err );
					          }
					          throw new PasswordChangeException( err );
				          }
			          } )
					  .Timeout( TimeSpan.FromSeconds( SERVER_TIMEOUT_SECONDS ) )
					  .Then( PersistPasswordChange , TaskScheduler.Default )
					  .Timeout( TimeSpan.FromSeconds( SERVER_TIMEOUT_SECONDS ) )
					  .Then( () =>
							 {
								 // Only non-directory sign-ins record the successful attempt in
								 // CDS.
								 if ( _ssoSourceApp != SSOApplication.ACTIVE_DIRECTORY )
								 {
									 var userAccountStatusManager = new UserAccountStatusManager( _cdsFactory );
									 userAccountStatusManager.RecordChangePasswordAttempt( _connectionClone , true , _isLoggedUsrAdmin , _userDefaults );
								 }
					         } , TaskScheduler.Default )
					  .Timeout( TimeSpan.FromSeconds( SERVER_TIMEOUT_SECONDS ) )
					  .Then( () =>
					         {
						         // Runs on the synchronization context that was current when
						         // ApplyPasswordChange was called. The dialog is hidden before the
						         // credentials are persisted and closed afterwards.
						         SuccessfullyChanged = true;
						         Hide();

						         AutoLogin.PersistAutoLoginInformation( _connectionClone , dataProtection );

						         var localCredentialVerifier = new LocalCredentialVerifier();
						         // Uses the original connection, whose password was updated only
						         // for USER sign-ins.
						         localCredentialVerifier.PersistRecord( _connection , _sessionDetails.SpeakerOid , _sessionDetails.LoginName );

						         Close();

						         Notification.ShowMessage( new ShowMessageNotification( 0 , null , Localization.Get( "ChangePassword.Success" ) , NotificationLevel.Information ) );
					         } , TaskScheduler.FromCurrentSynchronizationContext() )
					  .Then( () =>
					         {
						         // Update the account status since login already succeeded.
						         UserAccountStatusManager userAccountStatusManager = new UserAccountStatusManager( _cdsFactory );
						         // A failed reload is logged here and does not reach the error
						         // handler, so a completed change is not reported as a failure.
						         try
						         {
							         var uas = userAccountStatusManager.GetUserAccountSettings( _connection , _sessionDetails.LoginName , true , _isLoggedUsrAdmin );
							         _sessionDetails.AccountSettings = uas;
						         }
						         catch ( Exception reloadException )
						         {
							         _log.Error( "ChangePasswordControl::applyPasswordChange: account settings reload failed" , reloadException );
						         }
					         } , TaskScheduler.Default )
			          .Catch( ( Exception exception ) =>
			                  {
				                  // Resets the state so the user can try again after a specific
				                  // error.
				                  _log.Error( "ChangePasswordControl::applyPasswordChange" , exception );
				                  LockView = false;
				                  SuccessfullyChanged = false;
				                  InformSpecificError( exception );
			                  } , TaskScheduler.FromCurrentSynchronizationContext() );
		}

		private void PersistPasswordChange()
		{
			// Directory sign-ins were already changed in the first stage.
			if ( _ssoSourceApp == SSOApplication.ACTIVE_DIRECTORY )
			{
				return;
			}

			var provider = new CdsUserAccountProvider( _cdsFactory );
			provider.ResetPassword( _connectionClone , NewPassword );
			// The clone now holds the new password, which AutoLogin later persists.
			_connectionClone.password = NewPassword;
			if ( _ssoSourceApp == SSOApplication.USER )
			{
				_connection.password = NewPassword;
			}
		}

		private bool IsOldPasswordValid()
		{
			if ( _ssoSourceApp == SSOApplication.ACTIVE_DIRECTORY )
			{
				return true;
			}

			// Puts the old password on the clone before authenticating; PersistPasswordChange
			// later overwrites it with the new password.
			_connectionClone.password = OldPassword;
			var cdsCredentialVerifier = new CdsCredentialVerifier( _cdsFactory );
			return cdsCredentialVerifier.IsUserAuthenticated( _connectionClone );
		}

		private bool IsPasswordAlreadyUsed()
		{
			if ( _ssoSourceApp == SSOApplication.ACTIVE_DIRECTORY )
			{
				return false;
			}

			var userOid = _userOid;
			// NotReusable checks against the last 20 passwords; otherwise ReuseLimit, for example
			// 5, is passed on.
			var reuseLimit = _userDefaults.NotReusable ? 20 : _userDefaults.ReuseLimit;
			return UserAccountStatusUtil.IsPasswordAlreadyUsed( _cdsFactory , _connectionClone , userOid , NewPassword , reuseLimit );
		}

		private void InformSpecificError( Exception e )
		{
			// The exception received is expected to wrap the thrown one, so InnerException is
			// inspected. A PasswordChangeException shows its message and keeps the dialog open;
			// anything else hides the dialog, shows a generic error and closes it.
			if ( e?.InnerException is PasswordChangeException )
			{
				Notification.ShowDialog( new DialogRequest( e.InnerException.Message ) { Buttons = MessageBoxButton.OK , Title = Localization.Get( "Common.ErrorDialogTitle" ) } );
			}
			else
			{
				Hide();
				Notification.ShowDialog( new DialogRequest( Localization.Get( "ChangePassword.Error.Generic" ) ) { Buttons = MessageBoxButton.OK , Title = Localization.Get( "Common.ErrorDialogTitle" ) } );
				Close();
			}
		}

		/// <summary>
		/// Requests closing the window
		/// </summary>
		private void Close()
		{
			OnClose?.Invoke();
		}

		private void Hide()
		{
			OnHide?.Invoke();
		}

		#endregion

		/// <summary>
		/// Marks failures whose message is shown to the user as it stands.
		/// </summary>
		private class PasswordChangeException : Exception
		{			
			public PasswordChangeException( string message )
				: base( message )
			{
			}
		}

		private class DefaultValidator : ViewModelValidator<ChangePasswordViewModel>
		{
			public DefaultValidator()
			{
				RuleFor( vm => vm.NewPassword ).Custom( ( newPass , context ) =>
				                {
					                // The rule writes its results into the view model's Check
					                // flags and adds no failures, so it never makes a validation
					                // result invalid.
					                var instance = context.ParentContext.InstanceToValidate as ChangePasswordViewModel;
									bool hasLowercase = false, hasUppercase = false, hasNumeric = false, hasSpecial = false;

									if ( !string.IsNullOrEmpty( newPass ) )
									{
										instance.CheckNewPasswordConfirmed = instance.NewPassword == instance.ConfirmPassword;
										// The length must lie between MinPasswordLength and 20
										// inclusive; with a minimum of 8, "Abc12345" passes and a
										// 21-character entry fails.
										instance.CheckLength = instance.NewPassword.Length >= instance._userDefaults.MinPasswordLength && instance.NewPassword.Length <= 20;

										// When complex passwords are not required, the class flags
										// keep their previous values.
										if ( instance._userDefaults.RequireComplexPassword )
										{
											foreach ( char c in instance.NewPassword )
											{
												hasUppercase = hasUppercase || Char.IsUpper( c );
												hasLowercase = hasLowercase || Char.IsLower( c );
												hasNumeric = hasNumeric || Char.IsDigit( c );
												// Any character that is neither a letter nor a
												// digit, a space included, counts as special.
												hasSpecial = hasSpecial || !Char.IsLetterOrDigit( c );
											}

											// Counts the classes present and requires more than
											// two: "abc1" has two and fails, while "Abc1" has
											// three and passes.
											instance.CheckAtLeast3 = Convert.ToByte( hasLowercase ) + Convert.ToByte( hasUppercase ) + Convert.ToByte( hasNumeric ) + Convert.ToByte( hasSpecial ) > 2;
											instance.CheckLowercase = hasLowercase;
											instance.CheckUppercase = hasUppercase;
											instance.CheckNumeric = hasNumeric;
											instance.CheckSpecial = hasSpecial;
										}
									}
									else
									{
										// An empty new password clears every flag, which disables
										// Apply.
										instance.CheckNewPasswordConfirmed = false;
										instance.CheckLength = false;
										instance.CheckAtLeast3 = false;
										instance.CheckLowercase = false;
										instance.CheckUppercase = false;
										instance.CheckNumeric = false;
										instance.CheckSpecial = false;
									}				
				                } );

				RuleFor( vm => vm.ConfirmPassword ).Custom( ( confirmPass , context ) =>
				{
					var instance = context.ParentContext.InstanceToValidate as ChangePasswordViewModel;
					// A match is reported only when a new password exists, so two empty fields do
					// not count as confirmed.
					if ( !string.IsNullOrEmpty( instance.NewPassword ) )
					{
						instance.CheckNewPasswordConfirmed = instance.NewPassword == instance.ConfirmPassword;
					}
					else
					{
						instance.CheckNewPasswordConfirmed = false;
					}
				} );
			}
		}
	}
}
