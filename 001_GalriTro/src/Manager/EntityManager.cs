/*
 * EntityManager keeps every live entity in one static singly linked list, starting at firstEntity
 * and chained through NextEntity. AddEntity appends to the tail and gives each entity a UniqueId
 * from an ever-rising counter. The removal methods unlink entities and call Dispose on them.
 * Update runs each active entity and then sweeps out the inactive ones, and Draw draws the active
 * ones in list order. The query methods return arrays padded with trailing nulls, which callers
 * must skip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalriTro.Manager
{
    class EntityManager
    {
        private static Entity firstEntity;
        /// <summary>
        /// Next UniqueId to hand out; RemoveAll does not reset it, so ids are not reused after a
        /// level clear.
        /// </summary>
        private static int currentId = 0;

        /// <summary>
        /// Walks to the tail on every call, so adding costs time in proportion to the list length.
        /// The new entity's own NextEntity is kept, so any chain already hanging off it is appended
        /// too.
        /// </summary>
        public static int AddEntity(Entity entityToAdd)
        {
            entityToAdd.UniqueId = currentId;
            currentId++;

            if (firstEntity != null)
            {
                Entity tempPoint = firstEntity;
                while (tempPoint.NextEntity != null)
                    tempPoint = tempPoint.NextEntity;
                tempPoint.NextEntity = entityToAdd;
            }
            else    
                firstEntity = entityToAdd;
            return entityToAdd.UniqueId;
        }

        /// <summary>
        /// Matches on ID, not UniqueId, and removes only the first entity that matches. It returns
        /// true whenever the list is non-empty, even if nothing matched.
        /// </summary>
        public static bool RemoveEntityWithId(int idToRemove)
        {
            if (firstEntity == null)
                return false;
            if (firstEntity.ID != idToRemove)
            {
                Entity tempPoint = firstEntity;
                while (tempPoint.NextEntity != null && tempPoint.NextEntity.ID != idToRemove)
                    tempPoint = tempPoint.NextEntity;
                if (tempPoint.NextEntity != null)
                {
                    // The entity is disposed before it is unlinked; its own NextEntity is still
                    // read afterwards to bridge the gap.
                    tempPoint.NextEntity.Dispose();
                    tempPoint.NextEntity = tempPoint.NextEntity.NextEntity;
                }
            }
            else
            {
                firstEntity.Dispose();
                firstEntity = firstEntity.NextEntity;
            }
            return true;
        }

        /// <summary>
        /// If the head is inactive, it is removed and the method calls itself again until the head
        /// is active or the list is empty. The recursion depth equals the run of inactive entities
        /// at the front. After that, the walk stays on the same node after each removal, so several
        /// inactive entities in a row are all caught.
        /// </summary>
        public static bool RemoveInactiveEntities()
        {
            bool removed = false;
            if (firstEntity != null)
            {
                if (firstEntity.IsActive == true)
                {
                    Entity tempPoint = firstEntity;
                    while (tempPoint.NextEntity != null)
                    {
                        if (tempPoint.NextEntity.IsActive == true)
                            tempPoint = tempPoint.NextEntity;
                        else
                        {
                            tempPoint.NextEntity.Dispose();
                            tempPoint.NextEntity = tempPoint.NextEntity.NextEntity;
                            removed = true;
                        } 
                    }
                }
                else
                {
                    firstEntity.Dispose();
                    firstEntity = firstEntity.NextEntity;
                    RemoveInactiveEntities();
                    removed = true;
                }
            }
            else
            {
                removed = false;
            }
            return removed;
        }

        /// <summary>
        /// Disposes each entity in order and then drops the head. The removed entities keep their
        /// NextEntity links.
        /// </summary>
        public static void RemoveAll()
        {
            Entity entity = firstEntity;

            while(entity != null)
            {
                entity.Dispose();
                entity = entity.NextEntity;
            }

            firstEntity = null;
        }

        /// <summary>
        /// Returns null when no entity has that UniqueId.
        /// </summary>
        public static Entity GetEntityWithUniqueId(int uniqueId)
        {
            Entity entity = firstEntity;
            while (entity != null && entity.UniqueId != uniqueId)
                entity = entity.NextEntity;
            return entity;
        }

        /// <summary>
        /// Collects matches into an array that starts with one slot and doubles whenever it fills.
        /// Because it grows as soon as the last slot is taken, at least one trailing null always
        /// remains. For example, three matches grow the array from 1 to 2 to 4, leaving slot 3
        /// null. With no matches the result is a single null.
        /// </summary>
        public static Entity[] GetEntitiesWithId(int id)
        {
            Entity entity = firstEntity;
            Entity[] entitiesWithId = new Entity[1];
            int index = 0;
            while(entity != null)
            {
                if(entity.ID == id)
                {
                    entitiesWithId[index] = entity;
                    index++;
                    if (index == entitiesWithId.Length)
                    {
                        // The growth copies the full array into temp and then back into the first
                        // half of an array twice as long.
                        var temp = new Entity[entitiesWithId.Length];
                        for (int i = 0; i < entitiesWithId.Length; i++)
                        {
                            temp[i] = entitiesWithId[i];
                        }

                        entitiesWithId = new Entity[entitiesWithId.Length * 2];
                        for (int i = 0; i < entitiesWithId.Length; i++)
                        {
                            entitiesWithId[i] = null;
                        }

                        for (int i = 0; i < temp.Length; i++)
                        {
                            entitiesWithId[i] = temp[i];
                        }
                    }
                }
                entity = entity.NextEntity;
            }
            return entitiesWithId;
        }

        /// <summary>
        /// Same doubling scheme as GetEntitiesWithId. Entities keep the default CreatorId of -1
        /// unless it is changed, so a query for -1 returns every entity whose creator was never
        /// set.
        /// </summary>
        public static Entity[] GetEntitiesWithCreatorId(int id)
        {
            Entity entity = firstEntity;
            Entity[] entitiesWithId = new Entity[1];
            int index = 0;
            while (entity != null)
            {
                if (entity.CreatorId == id)
                {
                    entitiesWithId[index] = entity;
                    index++;
                    if (index == entitiesWithId.Length)
                    {
                        var temp = new Entity[entitiesWithId.Length];
                        for (int i = 0; i < entitiesWithId.Length; i++)
                        {
                            temp[i] = entitiesWithId[i];
                        }

                        entitiesWithId = new Entity[entitiesWithId.Length * 2];
                        for (int i = 0; i < entitiesWithId.Length; i++)
                        {
                            entitiesWithId[i] = null;
                        }

                        for (int i = 0; i < temp.Length; i++)
                        {
                            entitiesWithId[i] = temp[i];
                        }
                    }
                }
                entity = entity.NextEntity;
            }
            return entitiesWithId;
        }

        /// <summary>
        /// Same doubling scheme, selecting entities whose Solid flag is set.
        /// </summary>
        public static Entity[] GetSolidEntities()
        {
            Entity entity = firstEntity;
            Entity[] solidEntities = new Entity[1];
            int index = 0;
            while (entity != null)
            {
                if (entity.Solid == true)
                {
                    solidEntities[index] = entity;
                    index++;
                    if (index == solidEntities.Length)
                    {
                        var temp = new Entity[solidEntities.Length];
                        for (int i = 0; i < solidEntities.Length; i++)
                        {
                            temp[i] = solidEntities[i];
                        }

                        solidEntities = new Entity[solidEntities.Length * 2];
                        for (int i = 0; i < solidEntities.Length; i++)
                        {
                            solidEntities[i] = null;
                        }

                        for (int i = 0; i < temp.Length; i++)
                        {
                            solidEntities[i] = temp[i];
                        }
                    }
                }
                entity = entity.NextEntity;
            }
            return solidEntities;
        }

        /// <summary>
        /// The exclusion compares against UniqueId, not CreatorId. The default -1 excludes nothing,
        /// because UniqueIds start at 0.
        /// </summary>
        public static Entity[] GetUnphaseableEntities(int ignoreCreatorID = -1)
        {
            Entity entity = firstEntity;
            Entity[] unphaseableEntities = new Entity[1];
            int index = 0;
            while (entity != null)
            {
                if (entity.Phaseable == false && entity.UniqueId != ignoreCreatorID)
                {
                    unphaseableEntities[index] = entity;
                    index++;
                    if (index == unphaseableEntities.Length)
                    {
                        var temp = new Entity[unphaseableEntities.Length];
                        for (int i = 0; i < unphaseableEntities.Length; i++)
                        {
                            temp[i] = unphaseableEntities[i];
                        }

                        unphaseableEntities = new Entity[unphaseableEntities.Length * 2];
                        for (int i = 0; i < unphaseableEntities.Length; i++)
                        {
                            unphaseableEntities[i] = null;
                        }

                        for (int i = 0; i < temp.Length; i++)
                        {
                            unphaseableEntities[i] = temp[i];
                        }
                    }
                }
                entity = entity.NextEntity;
            }
            return unphaseableEntities;
        }

        /// <summary>
        /// Inactive entities are skipped during the pass and swept only afterwards, so the list is
        /// not changed mid-walk. Entities appended during the pass are reached in the same frame.
        /// An entity deactivated after it was passed stays in the list until a later Update finds
        /// it.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            Entity tempPoint = firstEntity;
            bool removeInactive = false;
            while(tempPoint != null)
            {
                if(tempPoint.IsActive == true)
                    tempPoint.Update(gameTime);
                else
                {
                    removeInactive = true;
                }
                tempPoint = tempPoint.NextEntity;
            }
            if(removeInactive)
                RemoveInactiveEntities();
        }

        /// <summary>
        /// Only active entities are drawn, in list order, which is insertion order.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            Entity tempPoint = firstEntity;
            while (tempPoint != null)
            {
                if (tempPoint.IsActive == true)
                    tempPoint.Draw(spriteBatch);
                tempPoint = tempPoint.NextEntity;
            }
        }
    }
}
