/*
 * Turns the HTTP response of a menu database generation request into either a plain return or an
 * exception with a Portuguese message. A 200 status passes. A 412 body is read as JSON and checked
 * first for a code field, then a stores list, then an options list. Any other status reports the
 * status and raw body.
 */
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using RestSharp;

namespace MenuTester
{
  public partial class MainForm : Form
  {
    private void ValidateGenerateDatabaseResponse(IRestResponse response) {
        if (response.StatusCode == HttpStatusCode.OK) {
            return;
        }

        if (response.StatusCode == HttpStatusCode.PreconditionFailed) {
          // Dynamic Newtonsoft objects return null for absent properties, which lets the checks
          // below probe fields that may be missing.
          dynamic preConditionResult = JsonConvert.DeserializeObject(new UTF8Encoding().GetString(response.RawBytes));

          // Every path inside this block throws, so a body with a code is never checked for stores
          // or options.
          if (preConditionResult.code != null) {
              // Joins plain values with newlines, so ["A","B"] becomes "A\nB". The object-valued
              // case below builds its own list instead.
              var values = string.Join("\n", preConditionResult.values);
              if (preConditionResult.code == "Product with part code auto generate") {
                  throw new Exception("Os seguintos produtos possuem part codes inválidos:\n" + values);
              }
              if (preConditionResult.code == "storeGroupsWithoutNavigations") {
                  throw new Exception("Os seguintos grupos de lojas não possuem navegação:\n" + values);
              }
              if (preConditionResult.code == "storeGroupsWithoutScreenLayout") {
                  throw new Exception("Os seguintos grupos de lojas não possuem Screen Layout:\n" + values);
              }
              if (preConditionResult.code == "ProductsWithInvalidQuantities") {
                  throw new Exception("Os seguintos produtos tem quantidades inválidas:\n" + values);
              }
              if (preConditionResult.code == "storeDoesNotBelongToAnyFranchiseeFiscalCategoryGroup") {
                  var list = "";
                  // For this code, each entry is an object and only its name is listed. The
                  // trailing newline is kept.
                  foreach(dynamic item in preConditionResult.values) {
                      list += item.name + "\n";
                  }
                  throw new Exception("As seguintes lojas não pertencer a um grupo de categorias fiscais do franqueado:\n" + list);
              }
              // Codes not matched above still throw, with the code itself as the heading.
              throw new Exception(preConditionResult.code.ToString() + ":\n" + values);
          }
          var stores = preConditionResult.stores;
          if (stores != null) {
              string formattedStores = "";
              foreach (dynamic store in stores) {
                  formattedStores += store.name + "\n";
              }
              // Removes the last newline. The guard avoids calling Substring(0, -1) when the list
              // is empty.
              if (formattedStores != "") {
                  formattedStores = formattedStores.Substring(0, formattedStores.Length - 1);
              }
              // The presence of a message field marks stores that belong to several navigation
              // groups, as opposed to stores with no navigation.
              if (preConditionResult.message != null) {
                  throw new Exception("As seguintes lojas estão em mais de um grupo de navegação:\n" + formattedStores);
              }
              throw new Exception("As seguintes lojas estão sem navegação:\n" + formattedStores);
          }

          var options = preConditionResult.options;
          if (options != null) {
              string formattedOptions = "";
              foreach (dynamic option in options) {
                  formattedOptions += option.name + "\n";
              }
              if (formattedOptions != "") {
                  formattedOptions = formattedOptions.Substring(0, formattedOptions.Length - 1);
              }
              throw new Exception("Os seguintes options estão sem composição:\n" + formattedOptions);
          }
          // This is reached by a 412 body with none of the recognised fields.
          throw new Exception("Pré condição não mapeada:" + response.Content);
        }
        throw new Exception("Erro interno gerando cardápio:\nStatus Code: " + response.StatusCode.ToString() + "\nBody:" + response.Content);
    }
  }
}
