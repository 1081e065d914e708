/*
 * Container for damageInstance, which stores a source entity and a damage amount in private
 * fields.
 */
using UnityEngine;

public class dlib{
    public class damageInstance{
        SERVER_EntityScript source;
        float damage;
        public damageInstance(SERVER_EntityScript source,float damage){
            this.source=source;
            this.damage=damage;
        }
    }
}
