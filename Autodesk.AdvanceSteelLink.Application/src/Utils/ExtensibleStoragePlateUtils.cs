/*
 * Builds a Revit Extensible Storage schema whose fields mirror a plate data object, writes that
 * object into an Entity of the schema, and reads an entity back into a new plate data object. The
 * schema's field set is fixed by NoOfFeatures when it is created, so saving with a larger feature
 * count finds no fields for the extra features. Length-like values are declared with the Length
 * spec and are always written and read in meters. Every helper catches its own exceptions, so
 * problems show up as a null result, a false return or fields that stay unset, not as exceptions.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class ExtensibleStoragePlateUtils
    {
        
        public ExtensibleStoragePlateUtils()
        {
            
        }

        /// <summary>
        /// Looks only at the first schema GUID on the element. An element with no entities gives
        /// Guid.Empty from FirstOrDefault, and the method then returns null.
        /// </summary>
        public Schema GetSchema(Element elem)
        {
             Schema schemaRet = null;

            Guid schemaGuid = elem.GetEntitySchemaGuids().FirstOrDefault();
            if (schemaGuid != Guid.Empty)
            {
                schemaRet = Schema.Lookup(schemaGuid);               
            }
            return schemaRet;
        }

        /// <summary>
        /// Creates a schema for storing plate information in the revit element
        /// </summary>
        /// <param name="strSchemaName"></param>
        /// <returns></returns>
        public Schema CreatePlateSchema(string strSchemaName, ExensibleStoragePlateData plateData)
        {
            Schema schemaRet = null;
            try
            {
                // A fresh GUID is used on every call, so each created schema is distinct even when
                // the name and feature count repeat.
                SchemaBuilder schemaBuilder = new SchemaBuilder(Guid.NewGuid());
                schemaBuilder.SetSchemaName(strSchemaName);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                // Points and bulges are arrays. Normal, thickness, offset and feature count are
                // single values.
                AddArrayToSchema(ExensibleStoragePlateData.ParamPoints, typeof(XYZ), ref schemaBuilder);
                AddArrayToSchema(ExensibleStoragePlateData.ParamBulges, typeof(double), ref schemaBuilder);
                AddSimpleFieldToSchema(ExensibleStoragePlateData.ParamNormal, typeof(XYZ), ref schemaBuilder);
                AddSimpleFieldToSchema(ExensibleStoragePlateData.ParamThickness, typeof(double), ref schemaBuilder);
                AddSimpleFieldToSchema(ExensibleStoragePlateData.ParamOffset, typeof(double), ref schemaBuilder);
                AddSimpleFieldToSchema(ExensibleStoragePlateData.ParamNoFeat, typeof(int), ref schemaBuilder);

                // Adds five fields per feature, with the index as a suffix. With NoOfFeatures = 2
                // that is ten extra fields, from "featVertices0" through "featCSyAxis1".
                for (int i = 0; i < plateData.NoOfFeatures; i++)
                {
                    string strParam = ExensibleStoragePlateData.ParamFeatPoints + i.ToString();
                    AddArrayToSchema(strParam, typeof(XYZ), ref schemaBuilder);
                    strParam = ExensibleStoragePlateData.ParamFeatBulges + i.ToString();
                    AddArrayToSchema(strParam, typeof(double), ref schemaBuilder);
                    strParam = ExensibleStoragePlateData.ParamFeatCSOrig + i.ToString();
                    AddSimpleFieldToSchema(strParam, typeof(XYZ), ref schemaBuilder);
                    strParam = ExensibleStoragePlateData.ParamFeatCSX + i.ToString();
                    AddSimpleFieldToSchema(strParam, typeof(XYZ), ref schemaBuilder);
                    strParam = ExensibleStoragePlateData.ParamFeatCSY + i.ToString();
                    AddSimpleFieldToSchema(strParam, typeof(XYZ), ref schemaBuilder);
                    
                }
                // If anything in the try block throws, Finish is never reached and the method
                // returns null.
                schemaRet = schemaBuilder.Finish();
            }
            catch (Exception)
            {

            }
            return schemaRet;
        }

        /// <summary>
        /// Fills a new Entity from the plate data but does not attach it to any element. The caller
        /// stores it with the returned value. A null schema gives null.
        /// </summary>
        public Entity SavePlateData(Schema schema, ExensibleStoragePlateData plateData)
        {
            Entity myData = null;
            try
            {
                if (schema == null)
                {
                    return myData;                    
                }
                myData = new Entity(schema);
                SaveXYZArray(ExensibleStoragePlateData.ParamPoints, schema, plateData.Points, ref myData);
                SaveDoubleArray(ExensibleStoragePlateData.ParamBulges, schema, plateData.Bulges, ref myData);
                SaveXYZ(ExensibleStoragePlateData.ParamNormal, schema, plateData.Normal, ref myData);
                SaveDouble(ExensibleStoragePlateData.ParamThickness, schema, plateData.Thickness, ref myData);
                SaveDouble(ExensibleStoragePlateData.ParamOffset, schema, plateData.Offset, ref myData);
                SaveInt(ExensibleStoragePlateData.ParamNoFeat, schema, plateData.NoOfFeatures, ref myData);
               

                // Indexes FeaturesPoints, FeaturesBulges and the three axis lists by i. Each must
                // have at least NoOfFeatures entries. If an index is out of range, the loop stops,
                // and the entity is returned with only the fields written so far.
                for (int i = 0; i < plateData.NoOfFeatures; i++)
                {
                    string strParam = ExensibleStoragePlateData.ParamFeatPoints + i.ToString();
                    SaveXYZArray(strParam, schema, plateData.FeaturesPoints[i], ref myData);
                    strParam = ExensibleStoragePlateData.ParamFeatBulges + i.ToString();
                    SaveDoubleArray(strParam, schema, plateData.FeaturesBulges[i], ref myData);
                    strParam = ExensibleStoragePlateData.ParamFeatCSOrig + i.ToString();
                    SaveXYZ(strParam, schema, plateData.featCSOrig[i], ref myData);
                    strParam = ExensibleStoragePlateData.ParamFeatCSX + i.ToString();
                    SaveXYZ(strParam, schema, plateData.featCSxAxis[i], ref myData);
                    strParam = ExensibleStoragePlateData.ParamFeatCSY + i.ToString();
                    SaveXYZ(strParam, schema, plateData.featCSyAxis[i], ref myData);
                    
                }               
            }
            catch (Exception)
            {
                
            }
            return myData;
        }

        /// <summary>
        /// plateData is always a new object, even on failure. It returns true only when the whole
        /// read finishes without an exception. A null schema makes ListFields throw, which is
        /// caught and gives false.
        /// </summary>
        public bool ReadPlateData(Schema schema, Entity entityData, out ExensibleStoragePlateData plateData)
        {
            bool bSuccess = false;
            plateData = new ExensibleStoragePlateData();

            if (entityData == null)
            {
                return bSuccess;
            }
            try
            {
                //this call might be quite slow, but in normal cases will not perform it more than ones per element
                Dictionary<string, Field> dictFields = new Dictionary<string, Field>();               
                // A single pass collects every field by name and fills the non-indexed values. The
                // indexed feature fields are then found through the dictionary instead of by
                // scanning the list again.
                var fields = schema.ListFields();
                foreach (Field field in fields)
                {
                    dictFields.Add(field.FieldName, field);
                    if (field.FieldName == ExensibleStoragePlateData.ParamPoints)
                    {
                        plateData.Points = entityData.Get<IList<XYZ>>(field, UnitTypeId.Meters);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamBulges)
                    {
                        plateData.Bulges = entityData.Get<IList<double>>(field, UnitTypeId.Meters);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamThickness)
                    {
                        plateData.Thickness = entityData.Get<double>(field, UnitTypeId.Meters);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamOffset)
                    {
                        plateData.Offset = entityData.Get<double>(field, UnitTypeId.Meters);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamNormal)
                    {
                        plateData.Normal = entityData.Get<XYZ>(field, UnitTypeId.Meters);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamNoFeat)
                    {
                        // The feature count is an int field with no spec, so it is read without a
                        // unit.
                        plateData.NoOfFeatures = entityData.Get<int>(field);
                    }
                  
                }
                // Relies on NoOfFeatures having been read in the first pass. If that field is
                // absent, the count stays 0 and no features are read.
                for (int i = 0; i < plateData.NoOfFeatures; i++)
                {
                    string strParam = ExensibleStoragePlateData.ParamFeatPoints + i.ToString();
                    Field fldFeatPoints;
                    dictFields.TryGetValue(strParam, out fldFeatPoints);
                    // A feature with no points field is skipped entirely. Each other per-feature
                    // field is added only if present, so the feature lists keep matching indexes
                    // only when every field exists.
                    if(fldFeatPoints != null)
                    {
                        // ToList turns the stored IList into a List, which is the element type of
                        // FeaturesPoints.
                        plateData.FeaturesPoints.Add(entityData.Get<IList<XYZ>>(fldFeatPoints, UnitTypeId.Meters).ToList());
                        strParam = ExensibleStoragePlateData.ParamFeatBulges + i.ToString();
                        Field fldFeatBulges;
                        dictFields.TryGetValue(strParam, out fldFeatBulges);
                        if (fldFeatBulges != null)
                        {
                            plateData.FeaturesBulges.Add(entityData.Get<IList<double>>(fldFeatBulges, UnitTypeId.Meters).ToList());
                        }
                        strParam = ExensibleStoragePlateData.ParamFeatCSOrig + i.ToString();
                        Field fldFeatCSOrigs;
                        dictFields.TryGetValue(strParam, out fldFeatCSOrigs);
                        if (fldFeatCSOrigs != null)
                        {
                            plateData.featCSOrig.Add( entityData.Get<XYZ>(fldFeatCSOrigs, UnitTypeId.Meters));
                        }
                        strParam = ExensibleStoragePlateData.ParamFeatCSX + i.ToString();
                        Field fldFeatCSx;
                        dictFields.TryGetValue(strParam, out fldFeatCSx);
                        if (fldFeatCSx != null)
                        {
                            plateData.featCSxAxis.Add(entityData.Get<XYZ>(fldFeatCSx, UnitTypeId.Meters));
                        }
                        strParam = ExensibleStoragePlateData.ParamFeatCSY + i.ToString();
                        Field fldFeatCSy;
                        dictFields.TryGetValue(strParam, out fldFeatCSy);
                        if (fldFeatCSy != null)
                        {
                            plateData.featCSyAxis.Add(entityData.Get<XYZ>(fldFeatCSy, UnitTypeId.Meters));
                        }
                    }                 
                    
                }
                
               

                bSuccess = true;
            }
            catch (Exception)
            {
                
            }

            return bSuccess;
        }
        /// <summary>
        /// Gives double and XYZ arrays the Length spec so they can be set and read with a length
        /// unit, which the save and read methods do in meters. Int arrays get no spec. A failure,
        /// such as a duplicate field name, is swallowed, and that field is missing from the schema.
        /// </summary>
        private void AddArrayToSchema(string strName, Type fieldType, ref SchemaBuilder schemaBuilder)
        {
            try
            {
                FieldBuilder fieldBuilder = schemaBuilder.AddArrayField(strName, fieldType);
                if (fieldType == typeof(double) || fieldType == typeof(XYZ))
                {
                    fieldBuilder.SetSpec(SpecTypeId.Length);
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Same spec rule as for arrays, applied to single-value fields. The int feature count is
        /// the only field declared here that gets no spec.
        /// </summary>
        private void AddSimpleFieldToSchema(string strName, Type fieldType, ref SchemaBuilder schemaBuilder)
        {
            try
            {
                FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(strName, fieldType);                
                if (fieldType == typeof(double) || fieldType == typeof(XYZ))
                {
                    fieldBuilder.SetSpec(SpecTypeId.Length);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The null check skips names the schema does not contain. This happens, for example, when
        /// the plate has more features than the schema was built for.
        /// </summary>
        private void SaveXYZ(string strName, Schema schema, XYZ pt, ref Entity entityData)
        {
            try
            {
                Field fieldESS = schema.GetField(strName);
                if (fieldESS != null)
                {
                    entityData.Set(fieldESS, pt, UnitTypeId.Meters);
                }
            }
            catch (Exception)
            {

            }
        }

        private void SaveDouble(string strName, Schema schema, double val, ref Entity entityData)
        {
            try
            {
                Field fieldESS = schema.GetField(strName);
                if (fieldESS != null)
                {
                    // The value is treated as meters, which matches the unit used when reading it
                    // back.
                    entityData.Set(fieldESS, val, UnitTypeId.Meters);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Int fields carry no spec, so the value is set without a unit.
        /// </summary>
        private void SaveInt(string strName, Schema schema, int val, ref Entity entityData)
        {
            try
            {
                Field fieldESS = schema.GetField(strName);
                if (fieldESS != null)
                {
                    entityData.Set(fieldESS, val);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The whole list is stored in one array field. Values are in meters.
        /// </summary>
        private void SaveXYZArray(string strName, Schema schema, IList<XYZ> pts, ref Entity entityData)
        {
            try
            {
                Field fieldESS = schema.GetField(strName);
                if (fieldESS != null)
                {
                    entityData.Set(fieldESS, pts, UnitTypeId.Meters);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Bulges are stored with the Length spec and in meters like the other doubles, so reading
        /// them back with meters returns the same numbers.
        /// </summary>
        private void SaveDoubleArray(string strName, Schema schema, IList<double> dbls, ref Entity entityData)
        {
            try
            {
                Field fieldESS = schema.GetField(strName);
                if (fieldESS != null)
                {
                    entityData.Set(fieldESS, dbls, UnitTypeId.Meters);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
