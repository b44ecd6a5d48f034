/*
 * Edits the player's profile. It fills the form from ProfileManager when the screen opens, marks
 * invalid fields red, and enables the validate button only when some field differs from the stored
 * profile. Saving writes every field back to ProfileManager first, then sends it through
 * ApiManager and shows the outcome in a popup. An optional Facebook login fills empty fields,
 * merges the Facebook birthday into the date dropdowns, loads the profile picture and sends the
 * Facebook user id to the server. Leaving with unsaved changes asks whether to save first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Calvovo.Managers;
using Calvovo.Popups;
using Calvovo.Utils;
using Facebook.Unity;

namespace Calvovo.Screens
{
	/// <summary>
	/// Edit user profile screen
	/// </summary>
	public class MyProfileScreen : MonoBehaviour
	{
		/// <summary>
		/// The last name input.
		/// </summary>
		public InputField inputLastName;
		public InputField inputFirstName;
		public InputField inputEmail;
		public InputField inputAddress;
		public InputField inputCity;
		public InputField inputCountry;
		public InputField inputPostcode;
		public InputField inputPhone;
		/// <summary>
		/// The three dropdowns hold two-digit day and month texts and four-digit years. The birth
		/// date is read from their caption texts and written back by matching option text.
		/// </summary>
		public EnhancedDropdown dropdownDay;
		public EnhancedDropdown dropdownMonth;
		public EnhancedDropdown dropdownYear;
		public Toggle toggleSexM;
		public Toggle toggleSexF;
		public ConfirmPopup confirmPopup;
		public ConfirmCancelPopup confirmCancelPopup;
		public Button validateButton;
		public Button facebookButton;

		public RawImage profilePicture;

		public Text debugUserId;

		/// <summary>
		/// Launched when the screen is back
		/// </summary>
		public event ScreenAction OnBack;
		public delegate void ScreenAction();

		private void Awake()
		{
			// Initialize all dropdowns with values
			dropdownDay.ClearOptions();
			// Days and months are padded to two digits because SetupBirthDate matches option text
			// exactly. A stored 05 finds option 05, while 5 would match nothing.
			List<string> opts = new List<string>();
			for (int i = 1; i <= 31; i++)
				opts.Add(i.ToString("00"));
			dropdownDay.AddOptions(opts);

			dropdownMonth.ClearOptions();
			opts = new List<string>();
			for (int i = 1; i <= 12; i++)
				opts.Add(i.ToString("00"));
			dropdownMonth.AddOptions(opts);

			dropdownYear.ClearOptions();
			opts = new List<string>();
			// Years run from the current year down to 100 years earlier, giving 101 options,
			// newest first.
			for (int i = DateTime.Today.Year; i >= DateTime.Today.Year - 100; i--)
				opts.Add(i.ToString());
			dropdownYear.AddOptions(opts);

			// Enable or disable the Facebook Login button
			debugUserId.text = string.Empty;
			// The user id label is filled only in the API debug mode and stays empty otherwise.
			if (ApiManager.Instance.DebugMode)
			{
				debugUserId.text = "USER ID = " + UserManager.Instance.UserID;
			}
			// The Facebook button shows only when the SDK is initialized and the player is not
			// logged in. The picture stays hidden until OnProfilePictureLoaded receives its
			// texture.
			if (FacebookManager.Instance.IsInitialized())
			{
				if (FacebookManager.Instance.IsLoggedIn())
				{
					this.facebookButton.gameObject.SetActive(false);
					this.profilePicture.gameObject.SetActive(false);
					LoadProfilePicture();
				} else
				{
					this.facebookButton.gameObject.SetActive(true);
					this.profilePicture.gameObject.SetActive(false);
				}
			} else
			{
				this.facebookButton.gameObject.SetActive(false);
				this.profilePicture.gameObject.SetActive(false);
			}
		}

		public void FacebookConnect()
		{
			// The button stays hidden during the login attempt. OnFBLogin or OnGetMyProfile shows
			// it again on error.
			this.facebookButton.gameObject.SetActive(false);
			FacebookManager.Instance.Login(OnFBLogin);
		}

		private void OnFBLogin(ILoginResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				Debug.Log("OnFBLogin : OK");
				FacebookManager.Instance.GetMyProfile(OnGetMyProfile);
			} else
			{
				facebookButton.gameObject.SetActive(true);
				Debug.Log("OnFBLogin : " + result.Error);
			}
		}

		private void OnGetMyProfile(IGraphResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				Debug.Log("OnGetMyProfile : " + result.RawResult);
				// Facebook values fill only fields that are still empty, so anything typed or
				// loaded from the stored profile wins.
				if (inputFirstName.text == string.Empty && result.ResultDictionary.ContainsKey("first_name"))
				{
					inputFirstName.text = result.ResultDictionary["first_name"].ToString();
				}
				if (inputLastName.text == string.Empty && result.ResultDictionary.ContainsKey("last_name"))
				{
					inputLastName.text = result.ResultDictionary["last_name"].ToString();
				}
				if (inputEmail.text == string.Empty && result.ResultDictionary.ContainsKey("email"))
				{
					inputEmail.text = result.ResultDictionary["email"].ToString();
				}
				// Gender is applied only when neither toggle is on. Any value other than male or
				// female leaves both toggles off.
				if (!toggleSexM.isOn && !toggleSexF.isOn && result.ResultDictionary.ContainsKey("gender"))
				{
					toggleSexM.isOn = result.ResultDictionary["gender"].ToString() == "male";
					toggleSexF.isOn = result.ResultDictionary["gender"].ToString() == "female";
				}
				if (result.ResultDictionary.ContainsKey("birthday"))
				{
					// 01/31/1980
					string bday = result.ResultDictionary["birthday"].ToString();

					// jj/mm/aaaa
					string savedBirthDate = ProfileManager.Instance.BirthDate;
					// The merge starts from the saved date split on slashes. If that gives fewer
					// than three parts, it uses the current dropdown captions instead.
					string[] current = savedBirthDate != null ? savedBirthDate.Split('/') : new string[0];
					if (current.Length < 3)
						current = new string[] { this.dropdownDay.captionText.text, this.dropdownMonth.captionText.text, this.dropdownYear.captionText.text };
					string[] fb = bday.Split('/');

					string year = current[2];
					string month = current[1];
					string day = current[0];

					// Facebook gives month/day/year and may share only part of it. A single
					// four-character part is a year, two parts are month and day, and three parts
					// are all three. Example: saved 12/03/1990 and Facebook 07/15 give 15/07/1990.
					if (fb.Length == 1 && fb[0].Length == 4)
						year = fb[0];

					if (fb.Length == 2)
					{
						month = fb[0];
						day = fb[1];
					}

					if (fb.Length == 3)
					{
						month = fb[0];
						day = fb[1];
						year = fb[2];
					}

					this.SetupBirthDate(day + "/" + month + "/" + year);
				}

				// CheckForm recolors the filled fields and enables validate if the Facebook data
				// now differs from the stored profile.
				this.CheckForm();

				LoadProfilePicture();

				// Envoyer le FBUID au serveur
				Dictionary<string, string> propsSave = new Dictionary<string, string>();
				// Only the Facebook user id is sent right away; the other fields are stored only
				// when the player validates.
				propsSave.Add("fuid", FacebookManager.Instance.GetFuid());
				ApiManager.Instance.UpdateUser(propsSave);

				confirmPopup.gameObject.SetActive(true);
				confirmPopup.ShowPopup("Vous êtes connecté à Facebook !");
			} else
			{
				this.facebookButton.gameObject.SetActive(true);
				Debug.Log("OnGetMyProfile : " + result.Error);

				confirmPopup.gameObject.SetActive(true);
				confirmPopup.ShowPopup("La connexion a échoué !");
			}
		}

		private void LoadProfilePicture()
		{
			// Parameters
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["type"] = "large"; // Large picture

			// The picture is requested by Facebook user id with caching enabled, and it becomes
			// visible only when the load callback fires.
			LeanLoader.load("https://graph.facebook.com/" + FacebookManager.Instance.GetFuid() + "/picture?type=large",
				new LLOptions()
				.setUseCache(true)
				.setCacheLife(604800)
				.setOnLoad(OnProfilePictureLoaded));
		}

		private void OnProfilePictureLoaded(Texture2D tex)
		{
			this.profilePicture.gameObject.SetActive(true);
			this.profilePicture.texture = tex;
		}

		private void OnHideUnity(bool isGameShown)
		{
			// A timeScale of 0 freezes scaled game time while hidden, and 1 restores normal speed
			// when shown.
			if (!isGameShown)
			{
				// Pause the game - we will need to hide
				Time.timeScale = 0;
			}
			else
			{
				// Resume the game - we're getting focus again
				Time.timeScale = 1;
			}
		}

		private void OnEnable()
		{
			// Each field is overwritten only by a non-null stored value, so a null keeps whatever
			// text the input already held.
			if (ProfileManager.Instance.FirstName != null)
				this.inputFirstName.text = ProfileManager.Instance.FirstName;
			if (ProfileManager.Instance.LastName != null)
				this.inputLastName.text = ProfileManager.Instance.LastName;
			if (ProfileManager.Instance.Email != null)
				this.inputEmail.text = ProfileManager.Instance.Email;
			if (ProfileManager.Instance.Address != null)
				this.inputAddress.text = ProfileManager.Instance.Address;
			if (ProfileManager.Instance.City != null)
				this.inputCity.text = ProfileManager.Instance.City;
			if (ProfileManager.Instance.Country != null)
				this.inputCountry.text = ProfileManager.Instance.Country;
			if (ProfileManager.Instance.ZipCode != null)
				this.inputPostcode.text = ProfileManager.Instance.ZipCode;
			if (ProfileManager.Instance.Phone != null)
				this.inputPhone.text = ProfileManager.Instance.Phone;

			// A stored sex other than M or F leaves both toggles off.
			if (ProfileManager.Instance.BirthDate != null)
				this.SetupBirthDate(ProfileManager.Instance.BirthDate);
			toggleSexM.isOn = ProfileManager.Instance.Sex == "M";
			toggleSexF.isOn = ProfileManager.Instance.Sex == "F";

			// This ends in CheckModifications, which disables validate when the form matches the
			// stored profile.
			this.CheckForm();
		}

		private void SetupBirthDate(string birthDate)
		{
			// BirthDate = jj/mm/aaaa
			string[] parts = birthDate.Split('/');

			// The birth date must be dd/mm/yyyy with at least three parts. A part that matches no
			// option text leaves that dropdown on its current value.
			for (int i = 0; i < this.dropdownDay.options.Count; i++)
			{
				if (this.dropdownDay.options[i].text == parts[0])
				{
					this.dropdownDay.value = i;
					break;
				}
			}
			for (int i = 0; i < this.dropdownMonth.options.Count; i++)
			{
				if (this.dropdownMonth.options[i].text == parts[1])
				{
					this.dropdownMonth.value = i;
					break;
				}
			}
			for (int i = 0; i < this.dropdownYear.options.Count; i++)
			{
				if (this.dropdownYear.options[i].text == parts[2])
				{
					this.dropdownYear.value = i;
					break;
				}
			}
		}

		public void CheckForm()
		{
			// Colorie les input en rouge s'ils ne sont pas valides
			this.SetInputValid(this.inputLastName, ProfileManager.Instance.CheckString(this.inputLastName.text));
			this.SetInputValid(this.inputFirstName, ProfileManager.Instance.CheckString(this.inputFirstName.text));
			this.SetInputValid(this.inputAddress, ProfileManager.Instance.CheckString(this.inputAddress.text));
			this.SetInputValid(this.inputCountry, ProfileManager.Instance.CheckString(this.inputCountry.text));
			this.SetInputValid(this.inputCity, ProfileManager.Instance.CheckString(this.inputCity.text));
			// Only the email has its own check; every other field goes through CheckString.
			this.SetInputValid(this.inputEmail, ProfileManager.Instance.CheckEmail(this.inputEmail.text));
			this.SetInputValid(this.inputPostcode, ProfileManager.Instance.CheckString(this.inputPostcode.text));
			this.SetInputValid(this.inputPhone, ProfileManager.Instance.CheckString(this.inputPhone.text));

			ColorBlock cbSexF = toggleSexF.colors;
			ColorBlock cbSexM = toggleSexM.colors;

			cbSexF.normalColor = new Color(1.0f, 0.6f, 0.6f);
			cbSexM.normalColor = new Color(1.0f, 0.6f, 0.6f);

			// Running the change check after the colors keeps validate in step with the form every
			// time the form is checked.
			this.CheckModifications();
		}

		private void CheckModifications()
		{
			bool anyChange = false;
			// A stored null counts as a change against any text, even empty text. For example, a
			// null FirstName with an empty input enables validate.
			if (this.inputFirstName.text != ProfileManager.Instance.FirstName) anyChange = true;
			if (this.inputLastName.text != ProfileManager.Instance.LastName) anyChange = true;
			if (this.inputEmail.text != ProfileManager.Instance.Email) anyChange = true;
			if (this.inputCountry.text != ProfileManager.Instance.Country) anyChange = true;
			if (this.inputCity.text != ProfileManager.Instance.City) anyChange = true;
			if (this.inputAddress.text != ProfileManager.Instance.Address) anyChange = true;
			if (this.inputPhone.text != ProfileManager.Instance.Phone) anyChange = true;
			if (this.inputPostcode.text != ProfileManager.Instance.ZipCode) anyChange = true;

			// The date is compared as the three captions joined with slashes, the same form
			// SaveProfile stores, for example 05/11/1987.
			if (this.dropdownDay.captionText.text + "/" + this.dropdownMonth.captionText.text + "/" + this.dropdownYear.captionText.text != ProfileManager.Instance.BirthDate)
				anyChange = true;

			// With no toggle on, this gives an empty string, which matches the empty Sex that
			// SaveProfile stores in that case.
			string sex = string.Empty;
			if (this.toggleSexM.isOn)
				sex = "M";
			else if (this.toggleSexF.isOn)
				sex = "F";
			if (sex != ProfileManager.Instance.Sex)
				anyChange = true;

			this.validateButton.interactable = anyChange;
		}

		/// <summary>
		/// Set a color to the input depending if the validation state
		/// Color is red if not valid, otherwise it's white
		/// </summary>
		/// <param name="input">The InputField to set its color</param>
		/// <param name="valid">If set to <c>true</c> valid.</param>
		public void SetInputValid(InputField input, bool valid)
		{
			// ColorBlock is a struct, so it is copied, edited and assigned back for the new color
			// to take effect.
			ColorBlock cb = input.colors;

			if (valid)
			{
				cb.normalColor = new Color(1, 1, 1);
			} else
			{
				cb.normalColor = new Color(1.0f, 0.6f, 0.6f);
			}

			input.colors = cb;
		}

		/// <summary>
		/// Validates the profile data and send to the server
		/// </summary>
		public void OnClickValidate()
		{
			AudioManager.Instance.PlayClickSound();
			this.SaveProfile(true);
		}

		/// <summary>
		/// The captions are stored as "dd/mm/yyyy". The popup closes the screen only when exitAfter
		/// is set and the save succeeded; a failed save shows the error and keeps validate active.
		/// </summary>
		public void SaveProfile(bool exitAfter = false)
		{
			ProfileManager.Instance.LastName = this.inputLastName.text;
			ProfileManager.Instance.FirstName = this.inputFirstName.text;
			ProfileManager.Instance.Email = this.inputEmail.text;

			ProfileManager.Instance.Address = this.inputAddress.text;
			ProfileManager.Instance.Country = this.inputCountry.text;
			ProfileManager.Instance.City = this.inputCity.text;
			ProfileManager.Instance.ZipCode = this.inputPostcode.text;
			ProfileManager.Instance.Phone = this.inputPhone.text;

			ProfileManager.Instance.BirthDate = this.dropdownDay.captionText.text + "/" + this.dropdownMonth.captionText.text + "/" + this.dropdownYear.captionText.text;

			// Sex is a special case
			if (this.toggleSexM.isOn)
				ProfileManager.Instance.Sex = "M";
			else if (this.toggleSexF.isOn)
				ProfileManager.Instance.Sex = "F";
			else
				ProfileManager.Instance.Sex = string.Empty;

			Debug.Log("MyProfileScreen - OnClickValidate() BirthDate=" + ProfileManager.Instance.BirthDate);

			// Update the inputs
			this.CheckForm();
			// CheckForm above ran after the stored values were replaced, so validate is already
			// off while the request is pending. The failure branch turns it back on.
			ApiManager.Instance.SaveProfile(delegate(bool success, string jsonData) {

				this.confirmPopup.gameObject.SetActive(true);
				if (!success)
				{
					this.validateButton.interactable = true;
					this.confirmPopup.ShowPopup("error.GENERIC".Localize());
					return;
				}
				System.Action callback = null;
				// ExitScreen is handed to the popup as its callback. By then validate is disabled,
				// so ExitScreen goes straight to OnBack.
				if (exitAfter)
					callback = ExitScreen;
				this.confirmPopup.ShowPopup("Vos coordonnées ont été mises à jour !", callback);

			});
		}

		public void OnClickBack()
		{
			AudioManager.Instance.PlayClickSound();
			ExitScreen();
		}

		public void ExitScreen()
		{
			// Nothing happens when no handler is subscribed to OnBack.
			if (OnBack != null)
			{
				// An enabled validate button means unsaved changes. OK saves and leaves after a
				// successful save, while the other choice leaves without writing the edits to
				// ProfileManager.
				if (validateButton.interactable)
				{
					this.confirmCancelPopup.gameObject.SetActive(true);
					this.confirmCancelPopup.ShowPopup("Vous n'avez pas enregistré vos modifications, cliquez sur 'Ok' pour le faire !", delegate {
						SaveProfile(true);
					}, delegate {
						OnBack();
					});

				} else
				{
					OnBack();
				}
			}

		}

		public void Update()
		{
			// Escape takes the same path as the back button, including the unsaved-changes prompt.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnClickBack();
			}
		}

	}
}
