using System;
using System.Globalization;

using Veldador.Web.GQL;

using UnityEngine;

namespace Veldador.Modele
{
    /// <summary>
    /// Named point of the game world: a signal, a spawn point, a scene, a video frame or a place on
    /// the map. Signals go by Slug, or by Identifier when Slug is empty.
    /// </summary>
    [Serializable]
    [GraphQLClass("entity")]
    public class Entity
    {
        [GraphQL("slug")]
        public string Slug;
        [GraphQL("identifier")]
        public string Identifier;

        /// <summary>
        /// Raw "x;y" text with a point as decimal separator, read by Coordinates.
        /// </summary>
        [GraphQL("coordinates")]
        public string _coordinates;

        /// <summary>
        /// Position on the map, as fractions of its width and height. Vector2.negativeInfinity when
        /// the entity has no readable coordinates.
        /// </summary>
        public Vector2 Coordinates
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_coordinates))
                    return Vector2.negativeInfinity;
                string[] values = _coordinates.Split(';');
                float x, y;
                if (values.Length < 2
                    || !float.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    || !float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    return Vector2.negativeInfinity;
                return new Vector2(x, y);
            }
        }
    }
}
