/*
 * Holds one room participant's id, display name, local flag and entity; the id is fixed at
 * construction because its setter is private.
 */
namespace Network
{
    public class RoomPlayer
    {
        private string id;
        private string displayName;
        private bool isLocal;
        private NetEntity entity;

        /// <summary>
        /// New players start as remote, and the entity stays null until SetEntity is called.
        /// </summary>
        public RoomPlayer(string id)
        {
            SetLocal(false);
            SetId(id);
        }

        private void SetId(string value)
        {
            id = value;
        }

        public string GetId()
        {
            return id;
        }

        public void SetDisplayName(string value)
        {
            displayName = value;
        }

        public string GetDisplayName()
        {
            return displayName;
        }

        public void SetLocal(bool value)
        {
            isLocal = value;
        }

        public bool IsLocal()
        {
            return isLocal;
        }

        public void SetEntity(NetEntity value)
        {
            entity = value;
        }

        public NetEntity GetEntity()
        {
            return entity;
        }
    }
}
