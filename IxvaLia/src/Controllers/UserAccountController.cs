/*
 * Serves the signed-in user's account data through routes that all go through the manager from
 * ObbenixAuthController. Reads return the manager's result directly. Writes forward the body or
 * route value and answer either true or an empty 200. Logout differs by returning
 * RemoveFenvaVikManager's result, and localization is read and written as a property on the
 * manager instead of through a method call.
 */
using AutoMapper;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OAuth;
using System.Collections.Generic;
using System.Web.Http;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers {
    public class UserAccountController : ObbenixAuthController {

        [Route("useraccounts")]
        [System.Web.Http.Description.ResponseType(typeof(IList<NorteNix.Models.UserAccount>))]
        public IHttpActionResult Get() {
            return Ok(GetFenvaVikManager().GetUserAccounts());
        }

        /// <summary>
        /// Logout answers with whatever RemoveFenvaVikManager returns rather than a fixed
        /// value.
        /// </summary>
        [Route("useraccount/logout")]
        [HttpGet]
        public IHttpActionResult Logout() {
            return Ok(RemoveFenvaVikManager());
        }

        [Route("useraccount/profile")]
        [System.Web.Http.Description.ResponseType(typeof(NorteNix.Models.UserAccount))]
        [HttpGet]
        public IHttpActionResult Profile() {
            return Ok(GetFenvaVikManager().GetUserProfile());
        }

        [Route("useraccount/profile")]
        [HttpPost]
        public IHttpActionResult SaveProfile(NorteNix.Models.UserAccount userProfile) {
            GetFenvaVikManager().SaveUserProfile(userProfile);
            return Ok(true);
        }

        [Route("useraccount/changepassword")]
        [HttpPost]
        public IHttpActionResult ChangePassword([FromBody] NorteNix.Models.ChangePassword changePassword) {
            // changePassword comes from the request body. If the body is empty it binds to null,
            // and this line throws before the manager is called.
            GetFenvaVikManager().ChangePassword(changePassword.currentPassword, changePassword.newPassword);
            return Ok(true);
        }

        [Route("useraccount/localization")]
        [HttpGet]
        public IHttpActionResult GetLocalization() {
            return Ok(GetFenvaVikManager().Localization);
        }

        [Route("useraccount/localization/{localization}")]
        [HttpPost]
        public IHttpActionResult SaveLocalization(string localization) {
            var serverMan = GetFenvaVikManager();
            // The route segment is assigned unchanged to the manager's Localization property, and
            // no check on it happens here.
            serverMan.Localization = localization;
            return Ok();
        }

    }

}
