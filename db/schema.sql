-- Schema of EFDbContext (Model.Concrete) for MySQL/MariaDB. Entity Framework creates nothing:
-- load this file into an empty database.

CREATE TABLE `Empresas` (
  `EmpresaId` int NOT NULL AUTO_INCREMENT,
  `Nombre` longtext,
  `Rfc` longtext,
  `Tipo` longtext,
  `Numero` longtext,
  `Provincia` int NOT NULL,
  `Canton` int NOT NULL,
  `Distrito` int NOT NULL,
  `Barrio` int NOT NULL,
  `OtrasSenas` longtext,
  `CodigoPais` int NOT NULL,
  `NumTelefono` int NOT NULL,
  `CorreoElectronico` longtext,
  `RutaCertificado` longtext,
  `PinCertificado` longtext,
  `ApiUsuario` longtext,
  `ApiClave` longtext,
  `ConsecutivoFactura` bigint NOT NULL,
  `ConsecutivoNotaDebito` bigint NOT NULL,
  `ConsecutivoNotaCredito` bigint NOT NULL,
  `ConsecutivoAceptado` bigint NOT NULL,
  `ConsecutivoAceptadoParcial` bigint NOT NULL,
  `ConsecutivoRechazado` bigint NOT NULL,
  PRIMARY KEY (`EmpresaId`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Configuracions` (
  `ConfiguracionId` int NOT NULL AUTO_INCREMENT,
  `Produccion` tinyint(1) NOT NULL,
  `CarpetaFactura` longtext,
  `CarpetaNotaDeCredito` longtext,
  `CarpetaNotaDeDebito` longtext,
  `TemplateDebito` longtext,
  `NameEmail` longtext,
  PRIMARY KEY (`ConfiguracionId`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Imagens` (
  `ImagenId` int NOT NULL AUTO_INCREMENT,
  `Source` longblob,
  PRIMARY KEY (`ImagenId`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Users` (
  `UserId` int NOT NULL AUTO_INCREMENT,
  `Name` longtext,
  `Password` longtext,
  `UserType` int NOT NULL,
  `PersonalInformation_Email` longtext,
  PRIMARY KEY (`UserId`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Logs` (
  `LogId` int NOT NULL AUTO_INCREMENT,
  `UserId` int NOT NULL,
  `Description` longtext,
  `InformationPC` longtext,
  PRIMARY KEY (`LogId`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE `RegistroHistorials` (
  `RegistroHistorialId` int NOT NULL AUTO_INCREMENT,
  `TxnID` longtext,
  `TipoDocumento` longtext,
  `Clave` longtext,
  `NumeroConsecutivo` longtext,
  `CedulaEmisor` longtext,
  `NombreEmpresaEmisor` longtext,
  `NombreEmpresaReceptor` longtext,
  `CustomerRef` longtext,
  `Total` decimal(18,5) NOT NULL,
  `FacturaXml` longtext,
  `RespuestaXml` longtext,
  `JsonEnvio` longtext,
  `JsonRespuesta` longtext,
  `EstadoFactura` longtext,
  `EstatusFactura` longtext,
  `IsRechazado` tinyint(1) NOT NULL,
  `FechaCreacion` datetime NOT NULL,
  `ArchivosAdjuntos` longtext,
  `OtrasSenas` longtext,
  `Memo` longtext,
  `MedioPago` longtext,
  `Terminos` longtext,
  `PlazoCredito` longtext,
  PRIMARY KEY (`RegistroHistorialId`)
) DEFAULT CHARSET=utf8mb4;

-- The first user, of type SYSTEM (0): "Admin", password "123", stored as its salted PBKDF2 hash
-- (User.HashPassword). Change the password after the first login (Perfil).
INSERT INTO `Users` (`Name`, `Password`, `UserType`, `PersonalInformation_Email`)
VALUES ('Admin', 'pbkdf2$100000$LJfIt0WoWK8jhm2GXn2UHg==$inD0YqB/oMCkYHu5YjXCNUvAHp/pzUX4Nh7GQeMKb9w=', 0, 'admin@localhost');
