/*
 * Networker runs Steam peer-to-peer traffic between lobby members. The constructor records every
 * other member as a connection, hooks the session callbacks, closes the lobby to joiners when this
 * player leads it, and maps each package type to a handler. ReadMessages drains incoming packets,
 * marks the sender as connected, deserializes each packet and dispatches it through
 * actionDictionary. Handlers either pass the package to the sending NetworkPeer's own table or
 * change entities, map tiles, score or ammo directly. client and peers are filled in outside the
 * constructor and must be ready before packets that use them arrive.
 */
using NetPackage;
using System;
using System.Collections.Generic;
using Steamworks;
using GalriTro.Manager;
using GalriTro.Tools;
using GalriTro.Time;

namespace GalriTro.Network
{
    class Networker
    {
        /// <summary>
        /// One entry per other lobby member at construction time. Connected turns true only once a
        /// packet has arrived from that member.
        /// </summary>
        public List<Connection> connections;

        protected Callback<P2PSessionRequest_t> sessionRequest;
        protected Callback<P2PSessionConnectFail_t> connectionFailed;

        public ClientPeer client;
        public List<NetworkPeer> peers;

        /// <summary>
        /// Static and rebuilt by every constructor. Lookups use the package's runtime type, and a
        /// type missing here makes the indexer in ReadMessages throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<Type, Action<CSteamID, IPackage>> actionDictionary;

        public Networker() 
        {
            peers = new List<NetworkPeer>();
            connections = new List<Connection>();

            // A snapshot of the lobby as it is now; members who join later are not added. The
            // local user is left out.
            for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(SteamLobby.ID); i++)
            {
                CSteamID connectionID = SteamMatchmaking.GetLobbyMemberByIndex(SteamLobby.ID, i);
                if(connectionID != SteamUser.GetSteamID())
                    connections.Add(new Connection(connectionID, false));
            }

            // The Callback objects are kept in fields so the registrations stay referenced for as
            // long as this Networker lives.
            sessionRequest = Callback<P2PSessionRequest_t>.Create(OnSessionRequest);
            connectionFailed = Callback<P2PSessionConnectFail_t>.Create(OnConnectionFailed);

            // Only the lobby leader closes the lobby to further joins.
            if (SteamLobby.IsLeader)
                SteamMatchmaking.SetLobbyJoinable(SteamLobby.ID, false);

            actionDictionary = new Dictionary<Type, Action<CSteamID, IPackage>>
            {
                //Update Entity
                {typeof(PhysicsState), UpdatePeer },
                {typeof(Display), UpdatePeer },
                {typeof(Animation), UpdatePeer },

                //Create Entity
                {typeof(CreateProjectile), UpdatePeer },

                //Update Entity
                {typeof(BulletState), UpdateBullet },

                //Update Entity
                {typeof(ShieldState), UpdatePeer },

                //Create Entity
                {typeof(CreateIce), UpdatePeer },

                //Create Entity
                {typeof(CreatePhase), UpdatePeer },

                //Update Entity
                {typeof(Teleport), UpdatePeer },

                //Create Entity
                {typeof(CreateBounce), UpdatePeer },

                //Update Entity
                {typeof(PlayerState), UpdatePeer },

                //Create Entity
                {typeof(CreatePortalProjectile), UpdatePeer },

                //Update Map
                {typeof(ActivateSmash), ActivateSmashTile },

                //Update Map
                {typeof(ActivateFragile), ActivateFragileTile },

                //Update Map
                {typeof(ActivateLava), ActivateLava },

                //Create Entity
                {typeof(CreatePickup), CreatePickup },

                //Update Score
                {typeof(ScoreState), UpdateScore },

                //Create Entity
                {typeof(CreateLaser), UpdatePeer },

                //Create Entity
                {typeof(CreateExplosive), UpdatePeer },

                //Create Entity
                {typeof(CreateControlled), UpdatePeer },

                //Update Entity
                {typeof(ChangeDirectoion), UpdatePeer },

                //Create Entity
                {typeof(CreateBullet), CreateBullet },

                //Destroy Entity
                {typeof(DestroyBullet), DestroyBullet },

                //Update or Create Entity
                {typeof(Magnet), UpdatePeer },

                // Update Ammo
                {typeof(AmmoState), UpdateAmmo }
            };
        }

        /// <summary>
        /// Must run after the map is loaded, because it subscribes to the tiles and the lava
        /// currently in Map. Calling it twice subscribes twice and sends each event twice.
        /// </summary>
        public void LoadTiles()
        {
            foreach (var extraTile in Map.ExtraTiles)
            {
                if (extraTile.smash)
                    extraTile.SmashTriggered += SendSmashTile;
                if (extraTile.fragile)
                    extraTile.FragileTriggered += SendFragileTile;
            }
            if(Map.LavaEntity != null)
                Map.LavaEntity.RaiseLava += SendLava;
        }

        private void OnConnectionFailed(P2PSessionConnectFail_t pCallback)
        {
            
        }

        /// <summary>
        /// Sent reliably, because a lost one-off event would never be repeated. Receivers build the
        /// pickup in CreatePickup; nothing here creates it locally.
        /// </summary>
        public void SendAbilityPickup(short positionX, short positionY, byte index)
        {
            BroadcastPackage(new CreatePickup(positionX, positionY, index) , EP2PSend.k_EP2PSendReliable);
        }

        /// <summary>
        /// True once every connection has delivered at least one packet, and also true when there
        /// are no connections at all.
        /// </summary>
        public bool CheckConnection()
        {
            foreach (var connection in connections)
            {
                if (connection.Connected == false)
                {
                    return false;
                }
            }

            return true;
        }
        

        /// <summary>
        /// The target is taken from the package's UserID, not from the sender. It updates the local
        /// client when the id is this user's own, and otherwise the first peer with that id.
        /// </summary>
        private void UpdateAmmo(CSteamID userID, IPackage package)
        {
            AmmoState ammoState = (AmmoState)package;

            if (ammoState.UserID == SteamUser.GetSteamID().m_SteamID)
            {
                client.hasBullet = ammoState.HasBullet;
            }
            else
            {
                foreach (var peer in peers)
                {
                    if (peer.userID.m_SteamID == ammoState.UserID)
                    {
                        peer.HasBullet = ammoState.HasBullet;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// When Spawned is false, the bullet belongs to the sender. It gets that peer's colour and
        /// is tagged with NetID and userID, so later BulletState and DestroyBullet packages can
        /// find it. When Spawned is true, a magenta bullet is made with no NetID or owner set.
        /// </summary>
        private void CreateBullet(CSteamID userID, IPackage package)
        {
            CreateBullet createBullet = (CreateBullet)package;

            if (createBullet.Spawned.Equals(false))
            {
                foreach (var peer in peers)
                {
                    if (peer.userID == userID)
                    {
                        BulletPickup pickup = new BulletPickup("Ammo", new Microsoft.Xna.Framework.Vector2(createBullet.X, createBullet.Y), 
                            0.15f, new Microsoft.Xna.Framework.Rectangle((int)createBullet.X, (int)createBullet.Y, 6, 6), 
                            new Microsoft.Xna.Framework.Vector2(createBullet.VelocityX, createBullet.VelocityY), 
                            peer.PlayerColor, false);

                        pickup.NetID = createBullet.ID;
                        pickup.userID = userID;

                        pickup.PickedUp += client.OnBulletPicked;

                        EntityManager.AddEntity(pickup);
                    }
                }
            }
            else
            {
                BulletPickup pickup = new BulletPickup("Ammo", new Microsoft.Xna.Framework.Vector2(createBullet.X, createBullet.Y),
                            0.15f, new Microsoft.Xna.Framework.Rectangle((int)createBullet.X, (int)createBullet.Y, 6, 6),
                            new Microsoft.Xna.Framework.Vector2(createBullet.VelocityX, createBullet.VelocityY),
                            new  Microsoft.Xna.Framework.Color(255, 0, 255), true);

                pickup.PickedUp += client.OnBulletPicked;

                EntityManager.AddEntity(pickup);
            }
        }

        private void DestroyBullet(CSteamID userID, IPackage package)
        {
            DestroyBullet destroyBullet = (DestroyBullet)package;

            // A UserID of 0 means every spawned bullet is destroyed. Otherwise only the bullet
            // matching both NetID and owner is destroyed. In both cases the sending peer gets its
            // bullet back, and the bullet is only marked inactive, so it leaves the list on the
            // next EntityManager.Update.
            if(destroyBullet.UserID != 0)
            {
                // The array from GetEntitiesWithId is padded with nulls, and the null check below
                // skips them.
                foreach (var entity in EntityManager.GetEntitiesWithId((int)EntityID.Bullet))
                {
                    BulletPickup bullet = (BulletPickup)entity;

                    if(bullet != null && bullet.NetID == destroyBullet.ID && bullet.userID.m_SteamID == destroyBullet.UserID)
                    {
                        foreach (var peer in peers)
                        {
                            if(peer.userID.m_SteamID == userID.m_SteamID)
                            {
                                peer.HasBullet = true;
                            }
                        }
                        bullet.IsActive = false;
                    }
                }
            }
            else
            {
                foreach (var entity in EntityManager.GetEntitiesWithId((int)EntityID.Bullet))
                {
                    BulletPickup bullet = (BulletPickup)entity;

                    if (bullet != null && bullet.spawned == true)
                    {
                        foreach (var peer in peers)
                        {
                            if (peer.userID.m_SteamID == userID.m_SteamID)
                            {
                                peer.HasBullet = true;
                            }
                        }
                        bullet.IsActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites position and velocity with the sender's values for each of the sender's
        /// bullets whose NetID matches.
        /// </summary>
        private void UpdateBullet(CSteamID userID, IPackage package)
        {
            BulletState bulletState = (BulletState)package;

            foreach (var entity in EntityManager.GetEntitiesWithId((int)EntityID.Bullet))
            {
                BulletPickup bullet = (BulletPickup)entity;

                if(bullet != null && bullet.userID == userID && bullet.NetID == bulletState.ID)
                {
                    bullet.Position.X = bulletState.X;
                    bullet.Position.Y = bulletState.Y;
                    bullet.Velocity.X = bulletState.VelocityX;
                    bullet.Velocity.Y = bulletState.VelocityY;
                }
            }
        }

        /// <summary>
        /// The target is chosen by the package's UserID: the local client when the id is this
        /// user's own, otherwise every peer with that id.
        /// </summary>
        private void UpdateScore(CSteamID userID, IPackage package)
        {
            ScoreState scoreState = (ScoreState)package;
            if (SteamUser.GetSteamID().m_SteamID == scoreState.UserID)
            {
                client.kills = scoreState.Kills;
            }
            else
            {
                foreach (var peer in peers)
                {
                    if (peer.userID.m_SteamID == scoreState.UserID)
                    {
                        peer.kills = scoreState.Kills;
                    }
                }
            }
        }

        private void CreatePickup(CSteamID userID, IPackage package)
        {
            CreatePickup pickup = (CreatePickup)package;

            // The ability pickup is drawn on layer 0.55.
            AbilityPickup abilityPickup = new AbilityPickup(new Microsoft.Xna.Framework.Vector2(pickup.PositionX, pickup.PositionY), pickup.Index, 0.55f);
            EntityManager.AddEntity(abilityPickup);
        }

        /// <summary>
        /// Raised by the map's lava entity through the subscription made in LoadTiles.
        /// </summary>
        private void SendLava(short randomY)
        {
            BroadcastPackage(new ActivateLava(randomY), EP2PSend.k_EP2PSendReliable);
        }

        /// <summary>
        /// A RandomY of 0 stops the lava rising; any other value starts it. The rise timer restarts
        /// either way. Unlike LoadTiles, this assumes Map.LavaEntity exists.
        /// </summary>
        private void ActivateLava(CSteamID userID, IPackage package)
        {
            ActivateLava lava = (ActivateLava)package;
            Map.LavaEntity.randomY = lava.RandomY;
            if (lava.RandomY != 0)
                Map.LavaEntity.rising = true;
            else
                Map.LavaEntity.rising = false;

            Map.LavaEntity.timeSinceRise = 0;
        }

        /// <summary>
        /// Only sessions from members recorded in connections are accepted; any other request gets
        /// no reply.
        /// </summary>
        private void OnSessionRequest(P2PSessionRequest_t pCallback)
        {
            if(connections.Find(item => { return item.ConnectionID.m_SteamID == pCallback.m_steamIDRemote.m_SteamID; }) != null)
                SteamNetworking.AcceptP2PSessionWithUser(pCallback.m_steamIDRemote);
        }

        private void SendFragileTile(short uniqueID)
        {
            BroadcastPackage(new ActivateFragile(uniqueID), EP2PSend.k_EP2PSendReliable);
        }
        private void SendSmashTile(short uniqueID, sbyte direction)
        {
            BroadcastPackage(new ActivateSmash(direction, uniqueID), EP2PSend.k_EP2PSendReliable);
        }

        /// <summary>
        /// Direction counts quarter turns. 0 gives a velocity of (1, 0), 1 gives about (0, 1), 2
        /// gives (-1, 0) and 3 gives about (0, -1). Float rounding leaves near-zero components
        /// instead of exact zeros.
        /// </summary>
        private void ActivateSmashTile(CSteamID userID, IPackage package)
        {
            ActivateSmash smash = (ActivateSmash)package;
            foreach (var tile in Map.ExtraTiles)
            {
                if(tile.uniqueID == smash.UniqueID)
                {
                    float radians = Microsoft.Xna.Framework.MathHelper.ToRadians(smash.Direction * 90);
                    Microsoft.Xna.Framework.Vector2 dir = new Microsoft.Xna.Framework.Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
                    tile.velocity = dir;
                }
            }
        }

        /// <summary>
        /// Every extra tile with the id starts shaking and falling apart, and any portal on it is
        /// told to disappear.
        /// </summary>
        private void ActivateFragileTile(CSteamID userID, IPackage package)
        {
            ActivateFragile fragile = (ActivateFragile)package;
            foreach (var tile in Map.ExtraTiles)
            {
                if (tile.uniqueID == fragile.UniqueID)
                {
                    tile.fallingApart = true;
                    tile.shakeTimer.Start();
                    if(tile.portal != null)
                        tile.portal.disapear = true;
                }
            }
        }

        /// <summary>
        /// The package goes to the first peer whose id equals the sender's, through that peer's own
        /// packageDictionary. A type missing there throws. Packets from a sender with no peer are
        /// dropped.
        /// </summary>
        private void UpdatePeer(CSteamID userID, IPackage package)
        {
            foreach (var peer in peers)
            {
                if (peer.userID == userID)
                {
                    Action<IPackage> action = peer.packageDictionary[package.GetType()];

                    action?.Invoke(package);
                    return;
                }
            }
        }
        /// <summary>
        /// The package is serialized once and the same bytes go to every connection. The unreliable
        /// default suits frequent state updates, while one-off events pass the reliable type.
        /// </summary>
        public void BroadcastPackage(IPackage package, EP2PSend type = EP2PSend.k_EP2PSendUnreliableNoDelay)
        {
            byte[] bytes = Formatter.Serialize(package);

            foreach (var connection in connections)
            {
                SteamNetworking.SendP2PPacket(connection.ConnectionID, bytes, (uint)bytes.Length, type);
            }
        }
        /// <summary>
        /// Always sent unreliably, whatever the package is.
        /// </summary>
        public void SendPackage(IPackage package, CSteamID receiver)
        {
            byte[] bytes = Formatter.Serialize(package);

            SteamNetworking.SendP2PPacket(receiver, bytes, (uint)bytes.Length, EP2PSend.k_EP2PSendUnreliableNoDelay);
        }

        /// <summary>
        /// Meant to run every frame. It loops until Steam reports no more queued packets. A packet
        /// that fails to read is skipped, and the whole buffer is deserialized whatever bytesRead
        /// says.
        /// </summary>
        public void ReadMessages()
        {
            while (SteamNetworking.IsP2PPacketAvailable(out uint packetSize))
            {
                byte[] bytes = new byte[packetSize];
                if (SteamNetworking.ReadP2PPacket(bytes, packetSize, out uint bytesRead, out CSteamID connectionID))
                {
                    var connection = connections.Find(item => { return item.ConnectionID.m_SteamID == connectionID.m_SteamID; });
                    if (connection != null)
                        connection.Connected = true;
                    var package = Formatter.Deserialize(bytes);

                    actionDictionary[package.GetType()]?.Invoke(connectionID, package);
                }
            }
        }
    }
}
