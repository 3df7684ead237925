using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System.Reflection;

namespace Griffon
{
    /// <summary>
    /// Type de la classe BaseObjet
    /// </summary>
    public class BaseObjet
    {
        /// <summary>
        /// Nom de l'objet
        /// </summary>
        public string nom;
        /// <summary>
        /// Type de l'objet (libre)
        /// </summary>
        public string type;
        /// <summary>
        /// ID unique de l'objet incrément (lecture seule)
        /// </summary>
        public readonly int ID;

        /// <summary>
        /// Liste des événements programmé de l'objet
        /// </summary>
        internal List<ScheduleObjet> schedList = new List<ScheduleObjet>();
        /// <summary>
        /// Initialise un nouvel objet
        /// </summary>
        public BaseObjet()
        {
            // Incremented before being read, so each object takes the counter's new value and no
            // two share an ID.
            d6.objID++;
            ID = d6.objID;
        }

        #region Schedule
        /// <summary>
        /// Appelle la fonction appelée dans la fonction de callback donnée dans le temps spécifié
        /// </summary>
        /// <param name="time">Temps de délai avant appeler l'événement, en milliseconde</param>
        /// <param name="callback">Fonction callback voidCallback appelée à la date donnée</param>
        /// <returns>Un objet représentant l'événement, retournera <b>null</b> si appel dès à présent</returns>
        public ScheduleObjet Schedule(int time, CallbackContainer callback)
        {
            // A delay of zero or less, negative included, runs the callback at once and returns
            // null; callers must allow for null.
            if (time > 0)
            {
                ScheduleObjet sched;
                // Reuses an idle entry before allocating. Only the fields of the chosen mode are
                // written, so the others may still hold values from earlier use.
                if (d6.timerIdleList.Count > 0)
                {
                    sched = d6.timerIdleList[0];
                    d6.timerIdleList.Remove(sched);
                }
                else
                {
                    sched = new ScheduleObjet();
                }
                // Due date on the d6.totalTime clock, e.g. totalTime 10 s and time 250 gives 10.25
                // s.
                sched.schedDate = d6.totalTime + TimeSpan.FromMilliseconds(time);
                sched.obj = this;
                sched.d6obj = false;
                sched.callback = callback;
                // fonctionMode tags the callback field used: 0 callback, 1 method name, 2 voidMod,
                // 3 voidModBaseObjet.
                sched.fonctionMode = 0;

                // Kept both in this object's list, so DeleteRefs and ReInit can reach it, and in
                // the global run list.
                schedList.Add(sched);
                d6.timerRunList.Add(sched);
                return sched;
            }

            callback.voidCallback();
            return null;
        }
        /// <summary>
        /// Appelle la fonction appelée dans la fonction de callback donnée dans le temps spécifié
        /// </summary>
        /// <param name="time">Temps de délai avant appeler l'événement, en milliseconde</param>
        /// <param name="mod">Fonction callback voidMod appelée à la date donnée</param>
        /// <returns>Un objet représentant l'événement, retournera <b>null</b> si appel dès à présent</returns>
        public ScheduleObjet Schedule(int time, voidMod mod)
        {
            if (time > 0)
            {
                ScheduleObjet sched;
                if (d6.timerIdleList.Count > 0)
                {
                    sched = d6.timerIdleList[0];
                    d6.timerIdleList.Remove(sched);
                }
                else
                {
                    sched = new ScheduleObjet();
                }
                sched.schedDate = d6.totalTime + TimeSpan.FromMilliseconds(time);
                sched.obj = this;
                sched.d6obj = false;
                sched.voidmod = mod;
                sched.fonctionMode = 2;

                schedList.Add(sched);
                d6.timerRunList.Add(sched);
                return sched;
            }
            mod.Invoke();
            return null;
        }
        /// <summary>
        /// Appelle la fonction appelée dans la fonction de callback donnée dans le temps spécifié
        /// </summary>
        /// <param name="time">Temps de délai avant appeler l'événement, en milliseconde</param>
        /// <param name="mod">Fonction callback voidModBaseObjet appelée à la date donnée</param>
        /// <returns>Un objet représentant l'événement, retournera <b>null</b> si appel dès à présent</returns>
        public ScheduleObjet Schedule(int time, voidModBaseObjet mod)
        {
            if (time > 0)
            {
                ScheduleObjet sched;
                if (d6.timerIdleList.Count > 0)
                {
                    sched = d6.timerIdleList[0];
                    d6.timerIdleList.Remove(sched);
                }
                else
                {
                    sched = new ScheduleObjet();
                }
                sched.schedDate = d6.totalTime + TimeSpan.FromMilliseconds(time);
                sched.obj = this;
                sched.d6obj = false;
                sched.voidmodbaseobj = mod;
                sched.fonctionMode = 3;

                schedList.Add(sched);
                d6.timerRunList.Add(sched);
                return sched;
            }
            mod.Invoke(this);
            return null;
        }
        /// <summary>
        /// Appelle la fonction donnée dans le temps spécifié
        /// </summary>
        /// <param name="time">Temps de délai avant appeler l'événement, en milliseconde</param>
        /// <param name="Method">Nom de la fonction appelée à la date donnée, sans paramètre</param>
        /// <returns>Un objet représentant l'événement, retourne <b>null</b> si appel dès à présent</returns>
        public ScheduleObjet Schedule(int time, string Method)
        {
            // A null param array means a method with no parameters.
            return Schedule(time, Method, null);
        }
        /// <summary>
        /// Appelle la fonction donnée dans le temps spécifié
        /// </summary>
        /// <param name="time">Temps de délai avant appeler l'événement, en milliseconde</param>
        /// <param name="Method">Nom de la fonction appelée à la date donnée</param>
        /// <param name="param">Paramètres passés à la fonction</param>
        /// <returns>Un objet représentant l'événement, retourne <b>null</b> si appel dès à présent</returns>
        public ScheduleObjet Schedule(int time, string Method, object[] param)
        {
            if (time > 0)
            {
                ScheduleObjet sched;
                if (d6.timerIdleList.Count > 0)
                {
                    sched = d6.timerIdleList[0];
                    d6.timerIdleList.Remove(sched);
                }
                else
                {
                    sched = new ScheduleObjet();
                }
                sched.schedDate = d6.totalTime + TimeSpan.FromMilliseconds(time);
                sched.obj = this;
                sched.d6obj = false;
                sched.method = Method;
                sched.param = param;
                sched.fonctionMode = 1;

                schedList.Add(sched);
                d6.timerRunList.Add(sched);
                return sched;
            }
            // The immediate path goes through execString, so an unknown name returns false instead
            // of throwing.
            execString(Method, param);
            return null;
        }
        #endregion

        /// <summary>
        /// Appelle une fonction à partir de son nom
        /// </summary>
        /// <param name="Method">Nom de la fonction à appeler</param>
        /// <returns>Valeur de retour de la fonction appelée, retourne <b>false</b> si la fonction est inexistante</returns>
        public object execString(string Method)
        {
            if (Method == null) { return null; }
            // GetMethod(string) finds public methods only and throws AmbiguousMatchException when
            // the name is overloaded.
            MethodInfo method = GetType().GetMethod(Method);
            if (method != null)
            {
                // Exceptions from the called method arrive wrapped in TargetInvocationException; a
                // void method returns null here.
                return method.Invoke(this, null);
            }
            // A null name gives null and a missing method gives false, so callers cannot tell a
            // missing method from one that returns false.
            return false;
        }
        /// <summary>
        /// Appelle une fonction à partir de son nom
        /// </summary>
        /// <param name="Method">Nom de la fonction à appeler</param>
        /// <param name="param">Paramètres transmis à la fonction</param>
        /// <returns>Valeur de retour de la fonction appelée, retourne <b>false</b> si la fonction est inexistante</returns>
        public object execString(string Method, object[] param)
        {
            if (Method == null) { return null; }
            MethodInfo method = GetType().GetMethod(Method);
            if (method != null)
            {
                // The param count and types must match the method, or Invoke throws.
                return method.Invoke(this, param);
            }
            return false;
        }
        /// <summary>
        /// Modifie un champ ou une propriété donnée par son nom
        /// </summary>
        /// <param name="field">Champ ou propriété à modifier</param>
        /// <param name="val">Objet à affecter à la propriété</param>
        /// <returns>true si la propriété est valide, sinon false</returns>
        public bool setValue(string field, object val)
        {
            // Properties are looked up before fields, so a public property hides a field of the
            // same name. A property without a setter or a value of the wrong type throws.
            PropertyInfo property = GetType().GetProperty(field);
            if (property != null)
            {
                property.SetValue(this, val, null);
                return true;
            }
            FieldInfo fieldInfo = GetType().GetField(field);
            if (fieldInfo != null)
            {
                fieldInfo.SetValue(this, val);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Récupère la valeur d'un champ ou d'une propriété donnée par son nom
        /// </summary>
        /// <param name="field">Champ ou propriété à récupérer</param>
        /// <returns>Valeur de la propriété, retourne <b>false</b> si le champ ou la propriété n'existe pas</returns>
        public object getValue(string field)
        {
            PropertyInfo property = GetType().GetProperty(field);
            if (property != null)
            {
                return property.GetValue(this, null);
            }
            FieldInfo fieldInfo = GetType().GetField(field);
            if (fieldInfo != null)
            {
                return fieldInfo.GetValue(this);
            }
            // Indistinguishable from a member whose value really is false.
            return false;
        }
        #region Utilitaire Diamond
        /// <summary>
        /// Affiche une chaine de charactère dans la console
        /// </summary>
        /// <param name="String">Chaine à afficher</param>
        public void echo(string String)
        {
            // Output is silent unless d6.stringInfos is set; stringOutput keeps only the last
            // message.
            if (!d6.stringInfos) { return; }
            Console.WriteLine(String);
            d6.stringOutput = String;
        }
        /// <summary>
        /// Change les 3 variables X Y Z d'un Vecteur
        /// </summary>
        /// <param name="vector">Vecteur à changer</param>
        /// <param name="x">Valeur X</param>
        /// <param name="y">Valeur Y</param>
        /// <param name="z">Valeur Z</param>
        public void SetVector3(ref Microsoft.Xna.Framework.Vector3 vector, float x, float y, float z)
        {
            // Taken by ref, so the caller's struct is changed and not a copy.
            vector.X = x;
            vector.Y = y;
            vector.Z = z;
        }
        #endregion
        /// <summary>
        /// Enlève les valeurs de l'objet des tables, listes et dictionnaires internes
        /// </summary>
        internal virtual void DeleteRefs()
        {
            // Only named objects are listed in ListNoms.
            if (nom != null)
            {
                d6.ListNoms.Remove(nom);
            }
            for (int i = schedList.Count, i2 = 0; i2 < i; --i)
            {
                schedList[i2].StopSched();
            }
        }
        /// <summary>
        /// Libère la mémoire d'un objet, sans l'enlever des tableaux, listes et dictionnaires internes
        /// </summary>
        internal virtual void Cleanup()
        {
        }
        /// <summary>
        /// Permet de repartir à zéro un objet placé en cache
        /// </summary>
        internal virtual void ReInit()
        {
            for (int i = schedList.Count, i2 = 0; i2 < i; --i)
            {
                schedList[i2].StopSched();
            }
        }
    }
}
