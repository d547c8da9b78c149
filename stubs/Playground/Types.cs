// Stand-in for the Playground sign-in SDK's values (Playground.SessionInfo, Guid, Credentials, AccountType, Flows, futures, profiles): plain stand-in.
using System;

namespace Playground
{
    public enum AccountType { AccountType_Uplay, AccountType_Steam, AccountType_SonyNetwork, AccountType_Facebook }

    public enum Flows { Flows_Authentication, Flows_Friends }

    public class Guid
    {
        private readonly string _value;

        // The empty id.
        public Guid() : this(System.Guid.Empty.ToString()) { }

        public Guid(string value) { _value = value; }

        public string GetString() { return _value; }
    }

    public class SessionInfo
    {
        private readonly string _ticket;
        private readonly Guid _profileId;
        private readonly string _nameOnPlatform;

        internal SessionInfo(string ticket, Guid profileId, string nameOnPlatform)
        {
            _ticket = ticket;
            _profileId = profileId;
            _nameOnPlatform = nameOnPlatform;
        }

        public string GetTicket() { return _ticket; }
        public Guid GetProfileId() { return _profileId; }
        public string GetNameOnPlatform() { return _nameOnPlatform; }
    }

    public class Credentials
    {
        private readonly AccountType _type;

        internal Credentials(AccountType type) { _type = type; }

        public AccountType GetCredentialsType() { return _type; }
    }

    public class Profile
    {
        public readonly string nameOnPlatform;
        public readonly Guid profileId;

        internal Profile(string nameOnPlatform, Guid profileId)
        {
            this.nameOnPlatform = nameOnPlatform;
            this.profileId = profileId;
        }
    }

    public class UplayProfile : IDisposable
    {
        public readonly Profile usProfile;

        internal UplayProfile(Profile profile) { usProfile = profile; }

        public void Dispose() { }
    }

    public class ErrorDetails
    {
        public readonly string description;

        internal ErrorDetails(string description) { this.description = description; }
    }

    // A future of the stand-in is complete when it is made: it failed if it has an error.
    public class AsyncInterface : IDisposable
    {
        private readonly ErrorDetails _error;

        internal AsyncInterface(string error) { _error = error == null ? null : new ErrorDetails(error); }

        public bool IsProcessing() { return false; }
        public bool HasSucceeded() { return _error == null; }
        public bool HasFailed() { return _error != null; }
        public ErrorDetails GetError() { return _error; }
        public void Dispose() { }
    }

    public class FutureVoid : AsyncInterface
    {
        internal FutureVoid(string error) : base(error) { }
    }

    public class FutureApplicationUsedVector : AsyncInterface
    {
        internal FutureApplicationUsedVector(string error) : base(error) { }
    }

    public class FutureUplayProfile : AsyncInterface
    {
        private readonly UplayProfile _result;

        internal FutureUplayProfile(UplayProfile result, string error) : base(error) { _result = result; }

        public UplayProfile GetResult() { return _result; }
    }
}
