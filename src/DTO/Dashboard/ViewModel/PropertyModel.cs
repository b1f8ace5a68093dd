/*
 * Component property settings read from a JSON string: description, image, required flag, maximum
 * length, allowed file types, items, image size and page type.
 */
using Dashboard.Backend.DAL.Enums;
using Newtonsoft.Json;
using System;

namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;

public class PropertyModel
{
    public string description { get; set; }
    public string image { get; set; }
    public bool required { get; set; }
    public string maxlength { get; set; }
    public string filetypes { get; set; }
    public string items { get; set; }
    public string imageSize { get; set; }
    public string pagetype { get; set; }

    public PropertyModel() { }

    /// <summary>
    /// A null or empty string leaves every field at its default. Otherwise the JSON is parsed into
    /// a temporary PropertyModel, and all eight fields are copied over.
    /// </summary>
    public PropertyModel(string _value)
    {
        if (!string.IsNullOrEmpty(_value))
        {
            try
            {
                // Newtonsoft builds the temporary object through the public parameterless
                // constructor, so parsing does not call back into this one. Malformed JSON throws
                // out of the constructor.
                PropertyModel props = JsonConvert.DeserializeObject<PropertyModel>(_value);

                this.description = props.description;
                this.required = props.required;
                this.image = props.image;
                this.maxlength = props.maxlength;
                this.filetypes = props.filetypes;
                this.items = props.items;
                this.imageSize = props.imageSize;
                this.pagetype = props.pagetype;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
