/*
 * Serializable course model mapped through the GraphQL attributes, where each attribute names the
 * remote field. A course carries its levels and a nested CourseType. Sequence.IsIncomplete
 * compares that type's Slug against "bloc_course".
 */
using System;

using Veldador.Web.GQL;

using RSG;

using UnityEngine;

namespace Veldador.Modele
{
    [Serializable]
    [GraphQLClass("course")]
    public class Course
    {
        [GraphQL]
        public string id;
        [GraphQL("name")]
        public string Name;
        [GraphQL("description")]
        public string Description;
        [GraphQL("courseType")]
        public CourseType Type;

        [GraphQL("levels")]
        public Level[] Levels;

        [Serializable]
        [GraphQLClass("course_type")]
        public class CourseType
        {
            [GraphQL]
            public string id;
            [GraphQL("name")]
            public string Name;
            [GraphQL("description")]
            public string Decription;
            [GraphQL("slug")]
            public string Slug;
        }
    }
}
