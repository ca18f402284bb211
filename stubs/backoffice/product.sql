-- Schema of the menu database (product.db) that the back office generates for a store and menu.
CREATE TABLE Product (ProductCode INTEGER PRIMARY KEY, ProductName TEXT);
CREATE TABLE Navigation (NavId INTEGER PRIMARY KEY, NavName TEXT);
CREATE TABLE ProductCustomParams (ProductCode INTEGER, CustomParamId TEXT, CustomParamValue TEXT);
CREATE TABLE NavigationCustomParams (NavId INTEGER, CustomParamId TEXT, CustomParamValue TEXT);
CREATE TABLE PosSaleTypeNavigation (POSId INTEGER, SaleType TEXT, NavId INTEGER);
