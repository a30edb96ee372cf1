namespace SoldaTix
{
    /// <summary>
    /// One printer's login as kept in the authentication list, keyed by MAC address.
    /// </summary>
    public class AuthenticationId
    {
        public AuthenticationId () { }

        public string  MACAddress { get; set; }
        public string  UserName{ get; set; }
        public string  Password { get; set; }
    }
}
