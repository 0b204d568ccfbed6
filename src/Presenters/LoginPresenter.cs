/*
 * Presents the login form. Edits to either field re-check whether the login button is enabled, and
 * button clicks forward to LoginController's DoLogin or DoCancelLogin. The controller receives
 * this presenter before the listeners are attached, and it drives the view back through
 * SetUsername, SetPassword, ShowWaitingMask and ShowError.
 */
using Karma.Metadata;
using NSUListView;
using Newtonsoft.Json;
using CyneLor.Controllers;
using DG.Tweening;
using Karma;
using CyneLor.Data;
using CyneLor.Localization;
using CyneLor.Net;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using CyneLor;


namespace CyneLor.Presenters
{
    [Presenter("Login", "master", ScreenOrientation.Portrait)]
    public class LoginPresenter : Karma.MVCPresenter
    {
        public const string view = "Login";

        public InputField username;
        public InputField password;
        public Button login;
        public Image loginButtonBg;
        public GameObject waitingMask;

        public Button close;


        #region properties
        public Karma.IRouter router
        {
            get;
            private set;
        }
        public Karma.MVCPresenter app
        {
            get;
            private set;
        }
        public DiContainer container
        {
            get;
            private set;
        }
        public CyneLor.Controllers.LoginController controller
        {
            get;
            private set;
        }
        #endregion

        public override void OnPresenterDestroy()
        {
        }

        [Inject]
        public void PostConstructor(Karma.IRouter router, ICApp app, DiContainer container, CyneLor.Controllers.LoginController controller)
        {
            this.router = router;
            this.app = (Karma.MVCPresenter)app;
            this.container = container;
            this.controller = controller;
            // The controller gets this presenter before the field and button listeners are added.
            // SetUsername and SetPassword refresh the button state themselves, so the state stays
            // correct either way.
            controller.PostConstructor(this);

            username.onValueChanged.AddListener(OnEditUsername);
            password.onValueChanged.AddListener(OnEditPassword);
            login.onClick.AddListener(OnClickLogin);
            close.onClick.AddListener(OnClickClose);
        }

        private void OnClickClose()
        {
            controller.DoCancelLogin();
        }

        private void OnClickLogin()
        {
            // Sends the field text exactly as entered, without trimming.
            controller.DoLogin(username.text, password.text);
        }

        private void OnEditPassword(string s)
        {
            UpdateLoginButtonState();
        }

        private void OnEditUsername(string s)
        {
            UpdateLoginButtonState();
        }

        /// <summary>
        /// The explicit refresh keeps the button state correct even when no onValueChanged listener
        /// is attached yet.
        /// </summary>
        public void SetUsername(string username)
        {
            this.username.text = username;
            UpdateLoginButtonState();
        }

        public void SetPassword(string password)
        {
            this.password.text = password;
            UpdateLoginButtonState();
        }

        /// <summary>
        /// Enables login only when both fields are non-empty; whitespace counts as content. The
        /// background switches between two fixed colors to match the enabled state.
        /// </summary>
        private void UpdateLoginButtonState()
        {
            bool parameter_ok = !string.IsNullOrEmpty(username.text) && !string.IsNullOrEmpty(password.text);
            if (parameter_ok)
            {
                loginButtonBg.color = new Color32(196, 175, 146, 255);
                login.interactable = true;
            }
            else
            {
                loginButtonBg.color = new Color32(178, 175, 169, 255);
                login.interactable = false;
            }
        }

        public void ShowWaitingMask(bool visible)
        {
            waitingMask.SetActive(visible);
        }

        /// <summary>
        /// Shows the message as a toast under this presenter's transform, passing 5 to
        /// Utils.ShowToastUI.
        /// </summary>
        public void ShowError(string message)
        {
            Utils.ShowToastUI(message, transform, 5);
        }
    }
}
