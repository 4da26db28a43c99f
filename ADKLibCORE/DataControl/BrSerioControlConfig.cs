namespace Norvirex.DataControl
{
    public enum BrSessionLockPolicy
    {
        disable_lock_on_connect,
    }

    public class BrSerioControlConfig : IBrSerioControlConfig
    {
        public string nodeName { get; set; }
        public string UA { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public BrSessionLockPolicy sessionLockPolicy { get; set; }

        public void setNodeName(string nodeName) { this.nodeName = nodeName; }
        public void setUA(string ua) { this.UA = ua; }
        public void setUsername(string username) { this.username = username; }
        public void setPassword(string password) { this.password = password; }
        public void setSessionLockPolicy(BrSessionLockPolicy policy) { this.sessionLockPolicy = policy; }

        /// <summary>The node name without the part after ':' (port and path are ignored).</summary>
        public string getPhoenixNodeName() { return nodeName?.Split(':')[0]; }
        public string getUA() { return UA; }
        public string getUsername() { return username; }
        public string getPassword() { return password; }
        public BrSessionLockPolicy getSessionLockPolicy() { return sessionLockPolicy; }
    }
}
