/*
 * Serves authenticated HTTP endpoints for a customer's access-data records, their groups and the
 * per-group passwords, handing every lookup and write to WebTicketLib. Most actions first resolve
 * the caller's login name to a user ID, which then scopes the library call. Reads are narrowed by
 * the caller's access groups: when that list is non-empty, only items whose group ID is in it come
 * back, while an empty list leaves results unfiltered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using ACS.Radix.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebTicketing.API.Lib;
using WebTicketing.API.Models;

namespace WebTicketing.API.Controllers
{
  [Authorize]
  public class AccessDataController : ApiController
  {
    [HttpGet, Route("api/accessdata/{kunId?}")]
    public List<AccessDataVm> Get(string kunId = null)
    {
      // Without a customer ID nothing is looked up, and an empty list is returned rather than an
      // error.
      if (string.IsNullOrEmpty(kunId)) return new List<AccessDataVm>();

      var user = WebTicketLib.GetUser(User.Identity.Name);
      var res = WebTicketLib.GetAccessData(user.ID, kunId);

      var groups = WebTicketLib.GetAccessDataGroups();
      var userAccessGroups = WebTicketLib.GetUserAccessGroups(user.ID);

      // Example: groups [A] keep only records whose GroupId is A, while [] returns everything
      // GetAccessData yielded.
      if (userAccessGroups.Count > 0)
      {
        res = res.Where(p => userAccessGroups.Contains(p.GroupId)).ToList();
      }
      return res;
    }

    [HttpGet, Route("api/accessdata/groups")]
    public IHttpActionResult GetAccessDataGroups()
    {
      var res = WebTicketLib.GetAccessDataGroups();

      var user = WebTicketLib.GetUser(User.Identity.Name);
      var userAccessGroups = WebTicketLib.GetUserAccessGroups(user.ID);

      if (userAccessGroups.Count > 0)
      {
        // Groups are matched on Kzdgrpid here, whereas Get matches records on GroupId.
        res = res.Where(p => userAccessGroups.Contains(p.Kzdgrpid)).ToList();
      }

      return Ok(res);
    }


    [HttpGet, Route("api/accessdata/usergroups")]
    public IHttpActionResult GetUserGroups()
    {
      var user = WebTicketLib.GetUser(User.Identity.Name);
      var userAccessGroups = WebTicketLib.GetUserAccessGroups(user.ID);

      return Ok(userAccessGroups);
    }

    [HttpGet, Route("api/accessdata/password/{dataAccessGroupId}/{selectedUserAccessLevel}")]
    public string GetPasswordDecrypted(string dataAccessGroupId, decimal selectedUserAccessLevel)
    {
      var user = WebTicketLib.GetUser(User.Identity.Name);
      var dbAccessLevel = WebTicketLib.GetUserAccessLevel(user.ID);
      // A caller whose stored level is below the requested one gets this message string instead of
      // a password, still with a success status. For example, stored 2 against requested 3 is
      // refused, while 3 against 3 proceeds.
      if (dbAccessLevel < selectedUserAccessLevel) return "Access denied. Lower data access level!";

      return WebTicketLib.GetPasswordDecrypted(dataAccessGroupId, user.ID);
    }

    [HttpPost, Route("api/accessdata/modifypassword")]
    public IHttpActionResult ModifyPassword(JObject data)
    {
      string newPassword = (string)data["newPassword"];
      string dataAccessGroupId = (string)data["dataAccessGroupId"];

      var user = WebTicketLib.GetUser(User.Identity.Name);
      WebTicketLib.ModifyPassword(user.ID, dataAccessGroupId, newPassword);
      return Ok();
    }

    [HttpPost, Route("api/accessdata/generatepassword")]
    public IHttpActionResult GenerateNewPassword(JObject data)
    {
      // A missing or non-numeric length makes the int cast throw, whereas a missing string field
      // simply becomes null.
      int length = (int)data["length"];
      string dataAccessGroupId = (string)data["dataAccessGroupId"];

      var user = WebTicketLib.GetUser(User.Identity.Name);
      WebTicketLib.GenerateNewPassword(user.ID, dataAccessGroupId, length);
      return Ok();
    }

    [HttpPost, Route("api/accessdata/saverecord")]
    public IHttpActionResult SaveAccessDataRecord(JObject data)
    {
      // Fields are copied one-to-one from the posted JSON, and accessLevel must be present because
      // its int cast fails otherwise.
      AccessDataRecord accessDataRecord = new AccessDataRecord
      {
        ID = (string)data["id"],
        accessDataGroupCode = (string)data["accessDataGroupCode"],
        SerialNumberId = (string)data["serialNumberId"],
        AccessLevel = (int)data["accessLevel"],
        User = (string)data["user"],
        Email = (string)data["email"],
        Url = (string)data["url"],
        Description = (string)data["description"],
        Description2 = (string)data["description2"]
      };

      var user = WebTicketLib.GetUser(User.Identity.Name);
      string customerId = (string)data["customerId"];

      WebTicketLib.SaveOrUpdateAccessDataRecord(user.ID, customerId, accessDataRecord);

      return Ok();
    }

    [HttpPost, Route("api/accessdata/saveval/{val}")]
    public IHttpActionResult SaveValue(string val)
    {
      return Ok();
    }

    [HttpGet, Route("api/accessdata/serialnumbers/{customerId}")]
    public IHttpActionResult GetSerialNumbers(string customerId)
    {
      var res = WebTicketLib.GetSeriennummerList(customerId, "", null);

      return Ok(res);
    }
  }
}
