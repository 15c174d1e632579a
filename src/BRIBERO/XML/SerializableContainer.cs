/*
 * Keeps one object of type T on a Unity component and stores it at file paths built from T's type
 * name. Save and Load pass the whole object through XmlSerializer. SaveClothingCSV and
 * LoadClothingCSV write and read a comma-separated table of clothing recipes, and they work only
 * when T is ClothingRecipeContainer. Loading the CSV does not create recipes. It overwrites bonus
 * entries of recipes already in the container, so the container must be filled first, for example
 * by Load. ContainerBehaviour exposes these operations without the type argument.
 */
using UnityEngine;
using FullInspector;
#region SystemIncludes
using System.Xml.Serialization;
using System.Collections.Generic;
#endregion

namespace BRIBERO.XML
{
    public abstract class ContainerBehaviour : BaseBehavior
    {
        public abstract void Save();
        public abstract void SaveClothingCSV();
        public abstract void Load();
        public abstract void LoadClothingCSV();
        public abstract string GetPath();
    }

    [System.Serializable]
    /// <summary>
    /// A globally accessible class designation, used to initialise and define a class as XML Serializable.
    /// </summary>
    public class SerializableContainer<T> : ContainerBehaviour
    {
        #region Properties
        /// <summary>Path in which the current container is/will be stored on disk.</summary>
        [SerializeField]
        private string m_path;

        /// <summary>Path in which the current container is/will be stored on disk.</summary>
        [SerializeField]
        private string m_csv_path;

        /// <summary>The container with which to serialise and deserialise.</summary>
        [SerializeField]
        private T m_container;
        #endregion

        #region Constructors
        public SerializableContainer()
        {
            // For example, a T named Foo gives "Assets/Dynamic/Core/XML/Foo.xml" and
            // "Assets/Dynamic/Core/CustomisationCSV/Foo.csv". Both are relative paths, so they
            // resolve against the process working directory.
            m_path = "Assets/Dynamic/Core/XML/" + typeof(T).Name + ".xml";
            m_csv_path = "Assets/Dynamic/Core/CustomisationCSV/" + typeof(T).Name + ".csv";
        }
        #endregion
        #region Getter/Setter
        /// <summary>
        /// Getter for m_container
        /// </summary>
        /// <returns> XmlContainer_T feature in the SerializableContainer </returns>
        public T GetContainer() 
        {
            return m_container;
        }

      
      #endregion

        protected override void Awake()
        {
            base.Awake();
        }

        #region Saving
        /// <summary> Used to save the current SerializableContainer object into XML</summary>
        public override void Save()
        {
            var serializer = new XmlSerializer(typeof(T));
            // FileMode.Create replaces any existing file, so each save fully rewrites the XML.
            using (var stream = new System.IO.FileStream(m_path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                serializer.Serialize(stream, m_container);
            }
        }

        public override void SaveClothingCSV()
        {
            //Custom serialisation of the Clothing XML into CSV
            List<List<string>> csvFile = new List<List<string>>();
            // Every cell carries its own trailing comma, and cells are later joined with no
            // separator, so a row of n cells ends up with n commas.
            csvFile.Add(new List<string> { "Dress Name,",
                                          "In Game Name,",
                                          "Rarity,",
                                          "Dance,",
                                          "SKU,",
                                          "Level Bonus 1,",                                          
                                          "Level Bonus 2,",
                                          "Level Bonus 3,",
                                          "Level Bonus 4,",
                                          "Level Bonus 5,",
                                          "Level Bonus 6,",
                                          "Level Bonus 7,",
                                          "Level Bonus 8,",
                                          "Level Bonus 9,",
                                          "Level Bonus 10,"});


            // For any T other than ClothingRecipeContainer or a subclass, this as-cast gives null.
            ClothingRecipeContainer container = m_container as ClothingRecipeContainer;
            XDictionary <string, ClothingRecipe> recipes = container.m_clothingRecipes;
            // The keys are copied into a list, so rows follow the dictionary's enumeration order
            // and each TryGetValue below finds its recipe.
            List<string> keyList = new List<string>(recipes.Keys);

            for (int i = 0; i < keyList.Count; i++)
            {
                ClothingRecipe recipe;
                recipes.TryGetValue(keyList[i], out recipe);                
                

                            
                //Level Bonus Array
                string levelBonusString = string.Empty;
                // Each level becomes one quoted cell holding one "bonus - amount" line per bonus,
                // each line ending in a carriage return. For example, a level with amounts 5 and 3
                // gives a quote, two such lines, a quote and a comma. An empty level gives two
                // quotes and a comma.
                for (int levelbonus = 0; levelbonus < recipe.m_levelBonuses.Length; levelbonus++)
                {                    
                    levelBonusString = levelBonusString + "\"";
                    for (int bonus = 0; bonus < recipe.m_levelBonuses[levelbonus].m_bonuses.Count; bonus++)
                    {
                        levelBonusString += recipe.m_levelBonuses[levelbonus].m_bonuses[bonus].m_bonus + " - " + recipe.m_levelBonuses[levelbonus].m_bonuses[bonus].m_bonusAmount + "\r";
                    }
                    levelBonusString += "\",";

                }
                // A row holds the key, name, rarity, dance and SKU cells, then one cell per level.
                csvFile.Add(new List<string> { keyList[i] + ",",
                                               recipe.m_name + ",",
                                               recipe.m_rarity + ",",
                                               recipe.m_dance + ",",
                                               recipe.m_sku + ",",
                                               levelBonusString });               
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Rows end in CRLF, which the CSV loader splits on just as it splits on commas.
            for (int index = 0; index < csvFile.Count; index++)
                sb.Append(string.Join("", csvFile[index].ToArray())).Append("\r\n");
            System.IO.File.WriteAllText(m_csv_path, sb.ToString());
        }
        #endregion

        #region Loading
        /// <summary> Used to load a previous XML serialisation back into the passed in object</summary>
        public override void Load()
        {
            // If the file is missing, the current container is left as it is.
            if (System.IO.File.Exists(m_path))
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var stream = new System.IO.FileStream(m_path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    m_container = (T)serializer.Deserialize(stream);
                }
            }
        }

        public override void LoadClothingCSV()
        {
            if (System.IO.File.Exists(m_csv_path))
            {
                //Custom deserialisation of the Clothing CSV into XML
                var container = m_container as ClothingRecipeContainer;
                XDictionary<string, ClothingRecipe> recipes = container.m_clothingRecipes;

                string delimiter = ",";
                char splitByChar = '-';
                var lines = System.IO.File.ReadAllText(m_csv_path);

                // Now splitting.
                string[] results = lines.Split(new[] { delimiter, "\r\n", "\n" }, System.StringSplitOptions.None);

                for (int i = 0; i < results.Length; i++)
                {
                    //Search for each clothing name
                    if (results[i].StartsWith("CLOTHES"))
                    {
                        //Grab current key
                        var key = results[i];

                        //Ensure clothes property exists in the XML
                        if (recipes.ContainsKey(key))
                        {                          
                            //Iterate through the level bonuses
                            int levelBonusesIterator = 0;
                            int levelBonusIndex = 0;
                            // Scans the tokens after the key up to the next CLOTHES token or the
                            // end of the file. Plain cells such as name and rarity are ignored.
                            // Each quoted token is taken as the next level, in order.
                            while (i + (levelBonusesIterator + 1) < results.Length && !results[i + (levelBonusesIterator + 1)].StartsWith("CLOTHES"))
                            {
                                if (results[i + (levelBonusesIterator + 1)].StartsWith("\""))
                                {
                                    //Split the level bonus into Bonus and Amount
                                    var bonusArray = results[i + (levelBonusesIterator + 1)].Split(new[] { "\r", "\n" }, System.StringSplitOptions.None);

                                    //Add bonus to the arrays
                                    for (int b = 0; b < bonusArray.Length; b++)
                                    {
                                        if (!string.IsNullOrEmpty(bonusArray[b]))
                                        {
                                            var levelBonus = bonusArray[b].Split(splitByChar);

                                            // Only bonus slots the recipe already has are
                                            // overwritten; extra CSV lines are ignored and no
                                            // entries are added.
                                            if (b < recipes[key].m_levelBonuses[levelBonusIndex].m_bonuses.Count && levelBonus.Length == 2)
                                            {
                                                string bonus = levelBonus[0];

                                                //The first entry still starts with the opening quote of the field.
                                                if (b == 0)
                                                {
                                                    bonus = bonus.Substring(1);
                                                }
                                                recipes[key].m_levelBonuses[levelBonusIndex].m_bonuses[b].m_bonus = (CostumeBonusType)System.Enum.Parse(typeof(CostumeBonusType), bonus, true);
                                                // The amount part is " 5" for an amount of 5, and
                                                // Substring(1) drops the space. Enum.Parse above
                                                // matches names case-insensitively and throws on
                                                // unknown ones.
                                                recipes[key].m_levelBonuses[levelBonusIndex].m_bonuses[b].m_bonusAmount = int.Parse(levelBonus[1].Substring(1));                                                	            
                                            }

                                        }
                                    }
                                    levelBonusIndex++;
                                }
                                levelBonusesIterator++;
                            }

                            // Moves i to the last token of this recipe's run, so the loop
                            // increment lands on the next CLOTHES token.
                            i += levelBonusesIterator;
                        }   
                    }
                }
            }        
        }
        #endregion

        public override string GetPath()
        {
            return m_path;
        }      
    }
}
