/*
 * A component made of a box trigger and a sprite model that reports a player entering it.
 * injectOnPlayerEnter can take over an entry: if it returns true, the entry is ignored and the
 * trigger stays active. Otherwise the collider is disabled, so onPlayerEnter fires once until it
 * is re-enabled.
 */
using System;
using UnityEngine;

namespace GameCore
{
    public class NextStageTrigger : AgsBehaviour
    {
        SpriteRenderer _model;

        public SpriteRenderer model => this.FindChild(ref _model);

        BoxCollider _trigger;

        public BoxCollider trigger => this.GetComponent(ref _trigger);

        public Vector3 size
        {
            set
            {
                trigger.size = value;
                // The sprite takes the collider's z extent as width and its x extent as height.
                model.size = new Vector2(value.z, value.x);
            }

            get => trigger.size;
        }

        public Func<bool> injectOnPlayerEnter { get; set; }

        public Action onPlayerEnter { get; set; }

        void Awake()
        {
            // Other colliders that don't carry a PlayerCharacter are ignored.
            gameObject.GetOrAddComponent<OnTriggerEnterListener>().SetListener("next", (other) => {
                if (other.GetComponent<PlayerCharacter>() == null)
                {
                    return;
                }

                if (injectOnPlayerEnter != null && injectOnPlayerEnter())
                {
                    return;
                }

                trigger.enabled = false;
                onPlayerEnter?.Invoke();
            });
        }
    }
}
