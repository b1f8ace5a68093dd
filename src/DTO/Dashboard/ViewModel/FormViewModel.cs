/*
 * Form-editing input: the form list, a name and value pair, and the selected Form entity.
 */
using System.Collections.Generic;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;

public class FormViewModel
{
    public List<Form> Forms { get; set; }
    public string     Name  { get; set; }
    public string     Value { get; set; }

    public Form Form { get; set; }
}
