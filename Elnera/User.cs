/*
 * Account records. User carries profile and credential fields plus a list of books. UserDevices
 * records a device id against an e-mail, with an active flag and added and updated times.
 */
using System;
using System.Collections.Generic;

namespace Elnera
{
    public class User
    {
        public User()
        { }

        public long UserId { get; set; }
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Salt { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string Image { get; set; }
        public bool IsActive { get; set; }
        public List < Book > Books { get; set; }
    }

    /// <summary>
    /// A device is linked to its owner by e-mail, since this class has no UserId.
    /// </summary>
    public class UserDevices
    {
        public UserDevices()
        {

        }

        public int RecId { get; set; }
        public string DeviceId { get; set; }
        public bool IsActiveDevice { get; set; }
        public string EMail { get; set; }
        public DateTime AddedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
